// Stand-in for UnityEngine.EventSystems (Unity UI package): UIBehaviour, EventSystem, event data,
// the handler interfaces and ExecuteEvents.
// What it does: EventSystem.current is the most recently enabled EventSystem; it keeps the selected
// GameObject and sends OnDeselect/OnSelect when the selection changes. RaycastAll answers from the
// active UI Graphics whose raycastTarget is on and whose RectTransform (world corners; screen space ==
// world space, as for a Screen Space - Overlay canvas) contains the pointer position, honouring
// CanvasGroup.blocksRaycasts and ICanvasRaycastFilter components on the graphic and its parents; the
// topmost graphic (later in hierarchy order) comes first. ExecuteEvents.Execute calls a handler
// interface on every active and enabled component of the target.
// What it does not do: no input module reads devices or dispatches pointer/keyboard/navigation events
// by itself (a caller sends them with ExecuteEvents), no canvases/sorting orders, no physics raycasters,
// no drag events, no automatic navigation between Selectables.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Base class of the UI components (Graphic, Selectable, EventSystem, input modules).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>True while the component is enabled on an active GameObject.</summary>
        internal virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>Marker for every event-system handler interface.</summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    /// <summary>Data of a non-pointer event (select, deselect, submit).</summary>
    public class BaseEventData
    {
        internal BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Data of a pointer event. Only the screen position is carried.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>Pointer position in screen pixels.</summary>
        public Vector2 position { get; set; }

        public enum InputButton { Left = 0 }

        /// <summary>The mouse button of the event (Left unless set).</summary>
        public InputButton button { get; set; }
    }

    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>One hit of EventSystem.RaycastAll.</summary>
    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public GameObject gameObject
        {
            get => m_GameObject;
            set => m_GameObject = value;
        }

        /// <summary>Position of the hit in the result list (0 = topmost).</summary>
        internal float index;
    }

    /// <summary>
    /// Holds the current selection and answers UI raycasts. The last enabled EventSystem is current.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        /// <summary>The most recently enabled EventSystem that is still enabled, or null.</summary>
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(es => es == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
        }

        /// <summary>The selected GameObject, or null.</summary>
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        private void OnEnable()
        {
            s_EventSystems.Remove(this);
            s_EventSystems.Insert(0, this);
        }

        private void OnDisable()
        {
            s_EventSystems.Remove(this);
        }

        /// <summary>
        /// Selects <paramref name="selected"/> (null clears): the old selection gets OnDeselect, the new
        /// one OnSelect. Selecting from inside a select/deselect handler is refused, as in Unity.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }

                BaseEventData data = new BaseEventData(this);
                ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>
        /// Fills <paramref name="raycastResults"/> with the UI graphics under eventData.position,
        /// topmost first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (eventData == null)
            {
                return;
            }

            Graphic[] graphics = Object.FindObjectsOfType<Graphic>();
            var hits = new List<KeyValuePair<Graphic, List<int>>>();
            GameObject[] roots = SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (g == null || !g.isActiveAndEnabled || !g.raycastTarget)
                {
                    continue;
                }
                if (!g.RaycastHit(eventData.position, null))
                {
                    continue;
                }
                List<int> key = HierarchyKey(g.transform, roots, i);
                hits.Add(new KeyValuePair<Graphic, List<int>>(g, key));
            }

            // Later in hierarchy order is drawn on top, so it comes first.
            hits.Sort((a, b) => CompareKeys(b.Value, a.Value));

            for (int i = 0; i < hits.Count; i++)
            {
                raycastResults.Add(new RaycastResult { gameObject = hits[i].Key.gameObject, index = i });
            }
        }

        /// <summary>
        /// The draw order of a transform: its root's place among the scene roots (roots outside the
        /// active scene, e.g. DontDestroyOnLoad ones, after them), then the sibling index at each level.
        /// </summary>
        private static List<int> HierarchyKey(Transform t, GameObject[] roots, int fallbackOrder)
        {
            var path = new List<int>();
            Transform cur = t;
            while (cur.parent != null)
            {
                path.Add(cur.GetSiblingIndex());
                cur = cur.parent;
            }
            int rootIndex = -1;
            if (roots != null)
            {
                for (int i = 0; i < roots.Length; i++)
                {
                    if (roots[i] != null && roots[i].transform == cur)
                    {
                        rootIndex = i;
                        break;
                    }
                }
            }
            if (rootIndex < 0)
            {
                rootIndex = (roots != null ? roots.Length : 0) + fallbackOrder;
            }
            path.Add(rootIndex);
            path.Reverse();
            return path;
        }

        private static int CompareKeys(List<int> a, List<int> b)
        {
            int n = Math.Min(a.Count, b.Count);
            for (int i = 0; i < n; i++)
            {
                int c = a[i].CompareTo(b[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            // A parent is drawn before its children.
            return a.Count.CompareTo(b.Count);
        }
    }

    /// <summary>Base of the input modules. Here a module reads no device and sends no event.</summary>
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>The legacy-input module (kept as a component only; it processes nothing).</summary>
    public class StandaloneInputModule : BaseInputModule
    {
    }

    /// <summary>Sends an event to the handler interfaces on a GameObject's components.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler =
            (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler =
            (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler =
            (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<ISelectHandler> s_SelectHandler = (h, d) => h.OnSelect(d);
        private static readonly EventFunction<IDeselectHandler> s_DeselectHandler = (h, d) => h.OnDeselect(d);

        public static EventFunction<IPointerDownHandler> pointerDownHandler => s_PointerDownHandler;
        public static EventFunction<IPointerUpHandler> pointerUpHandler => s_PointerUpHandler;
        public static EventFunction<IPointerClickHandler> pointerClickHandler => s_PointerClickHandler;
        internal static EventFunction<ISelectHandler> selectHandler => s_SelectHandler;
        internal static EventFunction<IDeselectHandler> deselectHandler => s_DeselectHandler;
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));

        private static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data != null && !(data is T))
            {
                throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            }
            return data as T;
        }

        /// <summary>
        /// Calls <paramref name="functor"/> on every component of <paramref name="target"/> that
        /// implements T (Behaviours only when active and enabled). An exception in one handler is
        /// logged and the others still run. Returns whether any handler was found.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }

            Component[] components = target.transform.GetComponents<Component>();
            var handlers = new List<T>();
            foreach (Component c in components)
            {
                if (c == null || !(c is T handler))
                {
                    continue;
                }
                if (c is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                handlers.Add(handler);
            }

            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            return handlers.Count > 0;
        }
    }

    /// <summary>Which event an EventTrigger entry answers.</summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Select = 9,
        Deselect = 10,
        Submit = 15,
        Cancel = 16,
    }

    /// <summary>
    /// Forwards the events it receives to the callbacks of its entries with the matching eventID.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEngine.Events.UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField]
        private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get
            {
                if (m_Delegates == null)
                {
                    m_Delegates = new List<Entry>();
                }
                return m_Delegates;
            }
            set => m_Delegates = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            List<Entry> list = triggers;
            for (int i = 0; i < list.Count; i++)
            {
                Entry entry = list[i];
                if (entry != null && entry.eventID == id && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
    }
}
