/* Stand-in for UnityEngine.GameObject: a named object of the one open scene that holds its
   components (a Transform, or a RectTransform when asked for, first). AddComponent creates the
   component at once and, as Unity does, runs its Awake and OnEnable at once when the object is
   active (on an inactive object they wait for its activation). SetActive sends
   OnEnable/OnDisable at once to the components of the subtree whose active-in-hierarchy state
   changes (a component not yet awake there gets Awake first), and deactivation stops their
   coroutines. Destroy tears down the object, its components and its children. */
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        Transform m_transform;
        bool m_activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params System.Type[] components)
        {
            base.name = name;
            var transformType = typeof(Transform);
            foreach (var t in components ?? System.Type.EmptyTypes)
                if (typeof(Transform).IsAssignableFrom(t)) transformType = t;
            m_transform = (Transform)System.Activator.CreateInstance(transformType, true);
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineHost.RegisterComponent(m_transform);
            EngineHost.RegisterGameObject(this);
            foreach (var t in components ?? System.Type.EmptyTypes)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_transform;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                var p = m_transform.m_parent;
                return p == null || p.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            HierarchyActiveChanged(was);
        }

        /// <summary>Sends the enable/disable messages after this object's active-in-hierarchy state may have changed.</summary>
        internal void HierarchyActiveChanged(bool wasActive)
        {
            bool now = activeInHierarchy;
            if (now != wasActive) ApplyActive(this, now, true);
        }

        static void ApplyActive(GameObject go, bool active, bool root)
        {
            if (go.m_destroyed || (!root && !go.m_activeSelf)) return; // an inactive child stays inactive either way
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                if (active && !c.m_awakened) EngineHost.Awaken(c);
                else c.RefreshEnabledState();
                if (!active && c is MonoBehaviour mb) EngineHost.StopAllCoroutines(mb);
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                ApplyActive(child.m_gameObject, active, false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(System.Type componentType)
        {
            if (m_destroyed) throw new System.InvalidOperationException("The GameObject '" + name + "' has been destroyed.");
            if (componentType.IsInstanceOfType(m_transform)) return m_transform;
            var c = (Component)System.Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineHost.RegisterComponent(c);
            if (activeInHierarchy) EngineHost.Awaken(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && c is T t) return t;
            return default;
        }

        internal override void DestroyNow() => EngineHost.TearDownGameObject(this);
    }
}
