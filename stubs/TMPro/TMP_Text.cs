// Stand-in for TextMeshPro's TMP_Text and TextMeshProUGUI: a Graphic keeping its string as written, rich-text tags included.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>The colour's alpha.</summary>
        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
