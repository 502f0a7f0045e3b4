/* Stand-in for UnityEngine.Events.UnityEvent and UnityAction: a parameterless event whose listeners
   are called in the order they were added. */
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public UnityEvent() { }

        public void AddListener(UnityAction call) => m_listeners.Add(call);

        public void Invoke()
        {
            foreach (var l in m_listeners.ToArray()) l();
        }
    }
}
