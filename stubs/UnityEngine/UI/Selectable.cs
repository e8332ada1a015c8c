// Stand-in for UnityEngine.UI's Selectable: interactable, also as parent CanvasGroups allow, and Select.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>Interactable, and no enabled CanvasGroup on it or above it turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            foreach (var group in GetComponentsInParent<CanvasGroup>(true))
                if (group.enabled && !group.interactable)
                    return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
