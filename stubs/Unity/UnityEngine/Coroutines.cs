/* Stand-in for the things a Unity coroutine can yield: YieldInstruction, Coroutine (the handle of a
   running coroutine, which can itself be yielded to wait for it), WaitForSeconds (simulated scaled
   time), WaitForSecondsRealtime (simulated unscaled time), CustomYieldInstruction and
   AsyncOperation (waited on until isDone). The player loop (EngineHost) does the stepping.
   AsyncOperation may be completed from any thread; `completed` is raised on the main thread. */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly List<IEnumerator> m_stack = new List<IEnumerator>();
        internal bool m_done;
        internal object m_wait;
        internal int m_resumeFrame;
        internal double m_resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_owner = owner;
            m_stack.Add(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntilTime = -1;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        // The end time is fixed on the first check, and cleared when reached, so the object can be yielded again.
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0) m_WaitUntilTime = Time.realtimeSinceStartupAsDouble + waitTime;
                bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntilTime - 1e-7;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1; }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_isDone;
        System.Action<AsyncOperation> m_completed;

        public virtual bool isDone => m_isDone;

        public float progress => isDone ? 1f : 0f;

        /// <summary>Raised on the main thread once the operation is done.</summary>
        public event System.Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) EngineHost.RunOnMainThread(() => value(this));
                else lock (this) m_completed += value;
            }
            remove { lock (this) m_completed -= value; }
        }

        /// <summary>Marks the operation done (from any thread) and queues `completed` for the main thread.</summary>
        protected internal void SetDone()
        {
            System.Action<AsyncOperation> handlers;
            lock (this)
            {
                if (m_isDone) return;
                m_isDone = true;
                handlers = m_completed;
                m_completed = null;
            }
            if (handlers != null) EngineHost.RunOnMainThread(() => handlers(this));
        }
    }
}
