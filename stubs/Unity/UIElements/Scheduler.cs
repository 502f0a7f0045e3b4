/* Stand-in for the UI Toolkit scheduler (IVisualElementScheduler / IVisualElementScheduledItem).
   Items run from UIToolkitLoop on EngineHost.Frame in simulated time (Time.realtimeSinceStartup in
   ms), only while their element is attached to a panel. Without Every an item runs once. */
using System;

namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime => now - start;
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action<TimerState> action;
        long interval = -1, nextRun, lastRun;
        Func<bool> until;

        internal ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            this.action = action;
            nextRun = lastRun = NowMs;
            isActive = true;
        }

        internal static long NowMs => (long)Math.Round(Time.realtimeSinceStartup * 1000.0);

        public VisualElement element { get; }
        public bool isActive { get; private set; }
        public void Resume() { isActive = true; Enlist(); }
        public void Pause() { isActive = false; }

        // A finished item leaves its element's list; resuming it puts it back.
        internal void Enlist()
        {
            var list = element.scheduled ??= new System.Collections.Generic.List<ScheduledItem>();
            if (!list.Contains(this)) list.Add(this);
        }
        public IVisualElementScheduledItem StartingIn(long delayMs) { nextRun = NowMs + delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { interval = Math.Max(0, intervalMs); return this; }
        public IVisualElementScheduledItem Until(Func<bool> stopCondition) { until = stopCondition; return this; }

        // Called once per frame for an attached element; true when the item is finished.
        internal bool Tick(long now)
        {
            if (!isActive || now < nextRun) return false;
            if (until != null && until())
            {
                isActive = false;
                return true;
            }
            var state = new TimerState { start = lastRun, now = now };
            lastRun = now;
            if (interval < 0) isActive = false;
            else nextRun = now + interval;
            action(state);
            return interval < 0 && !isActive;
        }
    }
}
