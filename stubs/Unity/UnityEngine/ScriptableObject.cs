/* Stand-in for UnityEngine.ScriptableObject: a data object that is not attached to a GameObject.
   CreateInstance builds one (the subclass's parameterless constructor may be private) and sends it
   Awake and OnEnable at once, as Unity does; destroying it sends OnDisable and OnDestroy. Resources
   uses the internal form that fills fields from JSON before those messages. */
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_messagesSent;

        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(System.Type type)
        {
            var so = Create(type);
            so?.SendCreated();
            return so;
        }

        /// <summary>Builds the object without sending any message.</summary>
        internal static ScriptableObject Create(System.Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created: it is not a concrete ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)System.Activator.CreateInstance(type, true);
            so.name = string.Empty;
            return so;
        }

        internal void SendCreated()
        {
            if (m_messagesSent) return;
            m_messagesSent = true;
            EngineHost.SendMessage(this, "Awake");
            if (!m_destroyed) EngineHost.SendMessage(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (m_messagesSent)
            {
                EngineHost.SendMessage(this, "OnDisable");
                EngineHost.SendMessage(this, "OnDestroy");
            }
            m_destroyed = true;
        }
    }
}
