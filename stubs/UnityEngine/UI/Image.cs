// Stand-in for UnityEngine.UI's Image: a Graphic keeping its fill amount.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        [SerializeField] float m_FillAmount = 1f;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }
}
