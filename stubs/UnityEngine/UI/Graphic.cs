// Stand-in for UnityEngine.UI's Graphic: colour, rect transform and the cross-faded alpha, kept as state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        /// <summary>The object should be made with a RectTransform (new GameObject(name, typeof(RectTransform))).</summary>
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Stand-in only: the alpha CrossFadeAlpha set (the canvas renderer's), 1 by default.</summary>
        public float fadeAlpha = 1f;

        /// <summary>Takes the target alpha at once; nothing is drawn, so the fade's duration is not played.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => fadeAlpha = alpha;
    }
}
