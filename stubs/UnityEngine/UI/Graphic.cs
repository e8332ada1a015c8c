// Stand-in for UnityEngine.UI's Graphic: colour, rect transform and the cross-faded alpha, kept as state and faded in time.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        /// <summary>The object should be made with a RectTransform (new GameObject(name, typeof(RectTransform))).</summary>
        public RectTransform rectTransform => transform as RectTransform;

        float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeDuration;
        bool fadeUnscaled;

        /// <summary>Stand-in only: the alpha the canvas renderer has now, on its way to what CrossFadeAlpha set (1 by default).</summary>
        public float fadeAlpha => fadeDuration <= 0f ? fadeTo
            : Mathf.Lerp(fadeFrom, fadeTo, ((fadeUnscaled ? Time.unscaledTime : Time.time) - fadeStart) / fadeDuration);

        /// <summary>Fades from the alpha it has now to the target over the duration, in scaled or unscaled time.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fadeFrom = fadeAlpha;
            fadeTo = alpha;
            fadeUnscaled = ignoreTimeScale;
            fadeStart = ignoreTimeScale ? Time.unscaledTime : Time.time;
            fadeDuration = duration;
        }
    }
}
