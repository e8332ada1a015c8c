// Stand-in for Devdog.General2.UI's UIWindow and UIUtility: window visibility with show and hide events.
using System;
using UnityEngine;

namespace Devdog.General2.UI
{
    /// <summary>
    /// A window's content is its first child: the window's own GameObject stays active while hidden (so
    /// its components keep running and can be found), and Show/Hide switch child 0. A window with no
    /// children switches its own GameObject. Show also sets the window's GameObject active.
    /// </summary>
    public class UIWindow : MonoBehaviour
    {
        public event Action OnShow;
        public event Action OnHide;

        GameObject content
        {
            get { return transform.childCount > 0 ? transform.GetChild(0).gameObject : gameObject; }
        }

        public bool isVisible
        {
            get { return gameObject.activeInHierarchy && content.activeSelf; }
        }

        public void Show()
        {
            if (isVisible)
                return;
            gameObject.SetActive(true);
            content.SetActive(true);
            OnShow?.Invoke();
        }

        public void Hide()
        {
            if (!isVisible)
                return;
            content.SetActive(false);
            OnHide?.Invoke();
        }
    }

    public static class UIUtility
    {
        /// <summary>Places a UI element at a screen position (a screen-space canvas: world = screen).</summary>
        public static void PositionRectTransformAtPosition(Component canvasChild, Transform rectTransform, Vector3 screenPosition)
        {
            rectTransform.position = screenPosition;
        }
    }
}
