// Stand-in for the Unity engine (UnityEngine.EventSystems), not the engine: written from this game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        internal readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        /// <summary>Always null: only overlay canvases are modelled.</summary>
        public Camera pressEventCamera { get; set; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; } = MoveDirection.None;
        public Vector2 moveVector { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    /// <summary>An input module on the EventSystem's object; the EventSystem's Update runs the first active one.</summary>
    public abstract class BaseInputModule : MonoBehaviour
    {
        internal abstract void StandInProcess(EventSystem system);
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> _enabled = new List<EventSystem>();
        GameObject _selected;

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current
        {
            get { foreach (var e in _enabled) if (e) return e; return null; }
        }

        public GameObject currentSelectedGameObject => _selected;

        /// <summary>Sends OnDeselect to the old selection, then OnSelect to the new one (nothing when it is the same).</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == _selected) return;
            var data = new BaseEventData(this);
            var old = _selected;
            Send<IDeselectHandler>(old, h => h.OnDeselect(data));
            _selected = selected;
            Send<ISelectHandler>(selected, h => h.OnSelect(data));
        }

        protected virtual void OnEnable() { if (!_enabled.Contains(this)) _enabled.Add(this); }
        protected virtual void OnDisable() { _enabled.Remove(this); }

        protected virtual void Update()
        {
            if (current != this) return;
            foreach (var m in GetComponents<BaseInputModule>())
                if (m.isActiveAndEnabled) { m.StandInProcess(this); break; }
        }

        internal static void StandInReset() => _enabled.Clear();

        /// <summary>Calls every active, enabled handler component of type T on the object. False when it has none.</summary>
        internal static bool Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null) return false;
            bool any = false;
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is T h) || !Receives(c)) continue;
                any = true;
                call(h);
            }
            return any;
        }

        /// <summary>The first object from go upwards that has an active, enabled handler of type T.</summary>
        internal static GameObject HandlerOf<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.gameObject.GetComponents<Component>())
                    if (c is T && Receives(c)) return t.gameObject;
            return null;
        }

        static bool Receives(Component c) => c && (!(c is Behaviour b) || b.isActiveAndEnabled);
    }
}
