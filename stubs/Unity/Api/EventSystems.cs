// Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem, event data, IPointerClickHandler, ExecuteEvents).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public partial class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    /// <summary>current is the first enabled EventSystem.</summary>
    public partial class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        public static EventSystem current => s_Enabled.Count > 0 ? s_Enabled[0] : null;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Only the property changes here, whereas Unity's EventSystem also sends OnDeselect to
            // the old selection and OnSelect to the new one.
            currentSelectedGameObject = selected;
        }

        private void OnEnable()
        {
            s_Enabled.Add(this);
        }

        private void OnDisable()
        {
            s_Enabled.Remove(this);
        }
    }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (i_Handler, i_Data) => i_Handler.OnPointerClick(i_Data as PointerEventData);

        /// <summary>Calls the function at once on every component of the target that implements T (behaviours only when active and enabled).</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            bool l_Handled = false;
            foreach (Component l_Component in target.GetComponents<Component>())
            {
                if (l_Component is T l_Handler && (!(l_Component is Behaviour l_Behaviour) || (l_Behaviour.enabled && target.activeInHierarchy)))
                {
                    functor(l_Handler, eventData);
                    l_Handled = true;
                }
            }
            return l_Handled;
        }
    }
}
