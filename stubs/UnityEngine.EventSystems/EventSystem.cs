// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem (raycasts, touch clicks), raycasters, pointer data, EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; the lifecycle methods are virtual so subclasses override them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        internal int sortingOrder;
        internal int depth;
    }

    /// <summary>A raycaster finds the objects under a screen point; enabled ones are what EventSystem.RaycastAll asks.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        protected override void OnEnable() { base.OnEnable(); s_Raycasters.Add(this); }
        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }
    }

    /// <summary>
    /// The first enabled EventSystem is current. RaycastAll asks every enabled raycaster and sorts the hits
    /// front to back. As the input module does on a phone, a touch that begins and ends over the same
    /// click handler (found from the topmost hit upwards) sends it OnPointerClick.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        IPointerClickHandler m_Pressed;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                s_Systems.Remove(value);
                if (value != null) s_Systems.Insert(0, value);
            }
        }

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            BaseRaycaster.s_Raycasters.RemoveAll(r => r == null);
            foreach (var r in BaseRaycaster.s_Raycasters.ToArray())
                if (r.IsActive()) r.Raycast(eventData, raycastResults);
            // Stable sort: higher sorting order first, then later-drawn (deeper in the hierarchy walk) first.
            var sorted = new List<RaycastResult>(raycastResults);
            var keys = new List<int>();
            for (int i = 0; i < sorted.Count; i++) keys.Add(i);
            // Unity also compares camera depth, sort priorities, sorting layer and distance. This
            // stub orders only by sortingOrder, then depth, then the original index.
            keys.Sort((a, b) =>
            {
                int c = sorted[b].sortingOrder.CompareTo(sorted[a].sortingOrder);
                if (c == 0) c = sorted[b].depth.CompareTo(sorted[a].depth);
                return c != 0 ? c : a.CompareTo(b);
            });
            raycastResults.Clear();
            foreach (var k in keys) raycastResults.Add(sorted[k]);
        }

        protected virtual void Update()
        {
            // Unity's input modules also handle the mouse and every touch. This stub reacts only
            // to the first touch, and only in the current EventSystem.
            if (current != this || Input.touchCount == 0) return;
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                m_Pressed = ClickHandlerAt(touch.position);
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                var handler = ClickHandlerAt(touch.position);
                var pressed = m_Pressed;
                m_Pressed = null;
                if (handler != null && ReferenceEquals(handler, pressed))
                    handler.OnPointerClick(new PointerEventData(this) { position = touch.position });
            }
            else if (touch.phase == TouchPhase.Canceled)
            {
                m_Pressed = null;
            }
        }

        IPointerClickHandler ClickHandlerAt(Vector2 screenPosition)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = screenPosition }, results);
            if (results.Count == 0) return null;
            for (var t = results[0].gameObject.transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is IPointerClickHandler h && (!(c is Behaviour b) || b.isActiveAndEnabled)) return h;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Unity defines many more event types. Only these two exist here, with Unity's values.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0, PointerClick = 4
    }

    /// <summary>Calls the entries (wired in a view) registered for an event type.</summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
        }

        /// <summary>
        /// Unity's EventTrigger also handles enter, exit, down, up, drag and more. Here only clicks
        /// arrive, so PointerEnter entries never fire.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
    }
}
