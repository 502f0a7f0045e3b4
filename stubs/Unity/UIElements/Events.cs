/* Stand-in for the UI Toolkit event system: EventBase with pooling, CallbackEventHandler
   (RegisterCallback / UnregisterCallback / SendEvent) and the event types the game uses. SendEvent
   dispatches at once: trickle-down from the root to the target's parent, the target, then bubble-up
   through the ancestors, for events that propagate. */
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public enum TrickleDown { NoTrickleDown, TrickleDown }
    public enum PropagationPhase { None, TrickleDown, AtTarget, BubbleUp = 3 }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public bool isPropagationStopped { get; private set; }

        protected EventBase() { Init(); }

        protected virtual void Init()
        {
            target = currentTarget = null;
            propagationPhase = PropagationPhase.None;
            bubbles = tricklesDown = true;
            isPropagationStopped = false;
        }

        public void StopPropagation() { isPropagationStopped = true; }
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        static readonly Stack<T> pool = new Stack<T>();
        internal bool pooled;

        public static T GetPooled()
        {
            T e = pool.Count > 0 ? pool.Pop() : new T();
            e.pooled = false;
            e.Init();
            return e;
        }

        // Returns the event to its pool.
        public override void Dispose()
        {
            if (pooled) return;
            pooled = true;
            pool.Push((T)this);
        }
    }

    // Events that go to their target only.
    public abstract class TargetOnlyEvent<T> : EventBase<T> where T : EventBase<T>, new()
    {
        protected override void Init() { base.Init(); bubbles = tricklesDown = false; }
    }

    public interface IPointerEvent
    {
        int pointerId { get; }
        int button { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; set; }
        public int button { get; set; }
        public Vector3 position { get; set; }
        public Vector3 deltaPosition { get; set; }
        // Relative to the element now handling the event (its worldBound, once laid out).
        public Vector3 localPosition
        {
            get
            {
                Rect wb = currentTarget is VisualElement ve ? ve.worldBound : Rect.zero;
                return float.IsNaN(wb.x) ? position : new Vector3(position.x - wb.x, position.y - wb.y, position.z);
            }
        }

        protected override void Init()
        {
            base.Init();
            pointerId = button = 0;
            position = deltaPosition = Vector3.zero;
        }
    }

    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }
    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerCancelEvent : PointerEventBase<PointerCancelEvent> { }
    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }

    public sealed class WheelEvent : EventBase<WheelEvent>
    {
        public Vector3 delta { get; set; }
        public Vector2 mousePosition { get; set; }
        protected override void Init() { base.Init(); delta = Vector3.zero; mousePosition = Vector2.zero; }
    }

    public sealed class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        protected override void Init() { base.Init(); keyCode = default; character = '\0'; }
    }

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; protected set; }

        public static T GetPooled(IEventHandler target, Focusable relatedTarget)
        {
            T e = GetPooled();
            e.target = target;
            e.relatedTarget = relatedTarget;
            return e;
        }

        protected override void Init() { base.Init(); relatedTarget = null; }
    }

    public sealed class FocusInEvent : FocusEventBase<FocusInEvent> { }
    public sealed class FocusOutEvent : FocusEventBase<FocusOutEvent> { }
    public sealed class FocusEvent : FocusEventBase<FocusEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
    public sealed class BlurEvent : FocusEventBase<BlurEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }

    public sealed class GeometryChangedEvent : TargetOnlyEvent<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            GeometryChangedEvent e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }

    public sealed class AttachToPanelEvent : TargetOnlyEvent<AttachToPanelEvent>
    {
        public IPanel originPanel { get; internal set; }
        public IPanel destinationPanel { get; internal set; }
    }

    public sealed class DetachFromPanelEvent : TargetOnlyEvent<DetachFromPanelEvent>
    {
        public IPanel originPanel { get; internal set; }
        public IPanel destinationPanel { get; internal set; }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }

        protected override void Init() { base.Init(); previousValue = newValue = default; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.RegisterCallback(callback);
            return true;
        }
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        struct Entry
        {
            public Type type;
            public Delegate callback;
            public Action<EventBase> invoke;
            public TrickleDown phase;
        }

        List<Entry> callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) throw new ArgumentException("callback parameter is null");
            callbacks ??= new List<Entry>();
            foreach (Entry en in callbacks)
                if (en.type == typeof(TEventType) && en.phase == useTrickleDown && en.callback.Equals(callback)) return;
            callbacks.Add(new Entry { type = typeof(TEventType), callback = callback, invoke = e => callback((TEventType)e), phase = useTrickleDown });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            callbacks?.RemoveAll(en => en.type == typeof(TEventType) && en.phase == useTrickleDown && en.callback.Equals(callback));
        }

        /// <summary>
        /// This stub dispatches even when the target is not attached to any panel. In Unity, an
        /// element without a panel drops the event.
        /// </summary>
        public virtual void SendEvent(EventBase e)
        {
            if (e == null) return;
            e.target ??= this;
            VisualElement t = e.target as VisualElement;
            if (t == null)
            {
                ((CallbackEventHandler)e.target).Invoke(e, PropagationPhase.AtTarget);
                return;
            }
            var path = new List<VisualElement>();
            if (e.bubbles || e.tricklesDown)
                for (VisualElement p = t.hierarchy.parent; p != null; p = p.hierarchy.parent)
                    path.Add(p);
            // A SendEvent made from inside a callback runs its whole dispatch before this one
            // resumes. Unity instead queues events sent during a dispatch and handles them after
            // the current one finishes.
            if (e.tricklesDown)
                for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
                    path[i].Invoke(e, PropagationPhase.TrickleDown);
            if (!e.isPropagationStopped)
                t.Invoke(e, PropagationPhase.AtTarget);
            if (e.bubbles)
                for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
                    path[i].Invoke(e, PropagationPhase.BubbleUp);
            e.currentTarget = null;
            e.propagationPhase = PropagationPhase.None;
        }

        internal void Invoke(EventBase e, PropagationPhase phase)
        {
            if (callbacks == null || callbacks.Count == 0) return;
            e.currentTarget = this;
            e.propagationPhase = phase;
            foreach (Entry en in callbacks.ToArray())
            {
                if (en.type != e.GetType()) continue;
                if (phase == PropagationPhase.TrickleDown && en.phase != TrickleDown.TrickleDown) continue;
                if (phase == PropagationPhase.BubbleUp && en.phase != TrickleDown.NoTrickleDown) continue;
                UIToolkitLoop.Safe(() => { en.invoke(e); return true; });
            }
        }
    }
}
