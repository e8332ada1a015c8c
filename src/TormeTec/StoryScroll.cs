/*
 * A static popup that shows one message in its text field and opens its UIWindow. Awake registers
 * the instance and caches the window first.
 */
using TMPro;
using UnityEngine;
using Devdog.General2.UI;

namespace TormeTec
{
    public class StoryScroll : MonoBehaviour
    {
        public static StoryScroll instance = null;

        UIWindow window = null;

        [SerializeField] TextMeshProUGUI text = null;

        private void Awake()
        {
            instance = this;
            window = gameObject.GetComponent<UIWindow>();
        }

        public void Show(string message)
        {
            text.SetText(message);
            window.Show();
        }
    }
}
