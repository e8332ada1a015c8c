// Stand-in for UnityEngine's CanvasGroup: alpha, interactable and blocksRaycasts, kept as state (Selectable and the pointer helpers read the last two).
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
