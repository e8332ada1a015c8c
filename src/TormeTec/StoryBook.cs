/*
 * A static popup that puts one or two messages into its text fields and opens its UIWindow. Awake
 * registers the instance and caches the window.
 */
using TMPro;
using UnityEngine;
using Devdog.General2.UI;

namespace TormeTec
{
    public class StoryBook : MonoBehaviour
    {
        public static StoryBook instance = null;

        UIWindow window = null;

        [SerializeField] TextMeshProUGUI text = null;
        [SerializeField] TextMeshProUGUI text2 = null;

        private void Awake()
        {
            instance = this;
            window = gameObject.GetComponent<UIWindow>();
        }

        public void Show(string message, string message2 = null)
        {
            text.SetText(message);
            // The second text is set even when message2 is null.
            text2.SetText(message2);
            window.Show();
        }
    }
}
