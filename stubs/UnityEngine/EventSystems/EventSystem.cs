// Stand-in for UnityEngine.EventSystems' EventSystem: the current system, the selection, and (stand-in only) the host's pointer helpers.
using System;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        /// <summary>The set one, else the first active and enabled EventSystem.</summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null || !s_Current.isActiveAndEnabled)
                    s_Current = FindObjectOfType<EventSystem>();
                return s_Current;
            }
            set => s_Current = value;
        }

        [NonSerialized] GameObject selected;


        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        // ---- Stand-in only: what a person's pointer sends, for the host and tests. ----

        /// <summary>
        /// A click on target as a person makes it: pointer down, up and click, each to the first object from
        /// target up its parents that handles it (a Button then invokes onClick if interactable). Returns false
        /// when the pointer cannot reach target (inactive, or under a CanvasGroup that blocks no raycasts) or
        /// nothing there takes a click.
        /// </summary>
        public static bool Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (!CanHit(target))
                return false;
            var data = new PointerEventData(current) { button = button };
            bool down = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            bool up = ExecuteHierarchy<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            bool click = ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return down || up || click;
        }

        /// <summary>The pointer moves onto target: IPointerEnterHandler on target and each of its parents.</summary>
        public static bool PointerEnter(GameObject target)
        {
            if (!CanHit(target))
                return false;
            var data = new PointerEventData(current);
            return ExecuteEach<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
        }

        /// <summary>The pointer leaves target: IPointerExitHandler on target and each of its parents.</summary>
        public static bool PointerExit(GameObject target)
        {
            if (target == null)
                return false;
            var data = new PointerEventData(current);
            return ExecuteEach<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }

        static bool CanHit(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            foreach (var group in target.GetComponentsInParent<CanvasGroup>(true))
                if (group.enabled && !group.blocksRaycasts)
                    return false;
            return true;
        }

        // Like Unity's ExecuteEvents.Execute: every active and enabled handler on the object.
        static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            bool any = false;
            foreach (var behaviour in go.GetComponents<MonoBehaviour>())
            {
                if (behaviour is T handler && behaviour.isActiveAndEnabled)
                {
                    call(handler);
                    any = true;
                }
            }
            return any;
        }

        static bool ExecuteHierarchy<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            for (var t = target.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, call))
                    return true;
            return false;
        }

        static bool ExecuteEach<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            bool any = false;
            for (var t = target.transform; t != null; t = t.parent)
                any |= Execute(t.gameObject, call);
            return any;
        }
    }
}
