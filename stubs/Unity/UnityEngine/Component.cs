/* Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: a component belongs to one
   GameObject and reaches its siblings with GetComponent; a Behaviour can be enabled and disabled,
   which sends OnEnable/OnDisable at once. MonoBehaviour declares none of the engine messages
   (Awake, Start, Update, OnEnable, ...): the player loop (EngineHost) finds them by name on the
   runtime type. MonoBehaviour runs coroutines in simulated time. */
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        // Lifecycle state kept by the player loop.
        internal bool m_awakened, m_enableSent, m_started;

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject?.transform;

        public override string name
        {
            get => m_gameObject != null ? m_gameObject.name : base.name;
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => m_gameObject != null ? m_gameObject.GetComponent<T>() : default;

        internal virtual bool SelfEnabled => true;

        /// <summary>Sends OnEnable or OnDisable when the component's effective state changed.</summary>
        internal void RefreshEnabledState()
        {
            bool should = !m_destroyed && m_awakened && m_gameObject != null && m_gameObject.activeInHierarchy && SelfEnabled;
            if (should == m_enableSent) return;
            m_enableSent = should;
            EngineHost.SendMessage(this, should ? "OnEnable" : "OnDisable");
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
                Debug.LogError("Destroying the Transform of a GameObject is not allowed; destroy the GameObject instead.");
            else
                EngineHost.TearDownComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                RefreshEnabledState();
            }
        }

        internal override bool SelfEnabled => m_enabled;

        public bool isActiveAndEnabled => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new System.NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineHost.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) EngineHost.StopCoroutine(routine);
        }

        public void StopAllCoroutines() => EngineHost.StopAllCoroutines(this);
    }
}
