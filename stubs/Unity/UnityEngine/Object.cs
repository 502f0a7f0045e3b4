/* Stand-in for UnityEngine.Object: the base of every engine object (GameObject, components, assets).
   It keeps a name and hide flags, overloads ==, != and the bool conversion so that a destroyed object
   compares equal to null as in Unity, and holds Destroy / DestroyImmediate / DontDestroyOnLoad and
   the finders over the live GameObjects. Destroy is deferred to the end of the current frame when
   called during a frame, and takes effect at once between frames (from a host or a test). */
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        internal bool m_destroyed, m_destroyQueued, m_dying;
        string m_name;

        public virtual string name
        {
            get => m_name ?? string.Empty;
            set => m_name = value;
        }

        public HideFlags hideFlags { get; set; }

        public override bool Equals(object other) => other is Object o ? this == o : other is null && m_destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsAlive(Object o) => !(o is null) && !o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if (x is null || y is null) return !IsAlive(x) && !IsAlive(y); // a destroyed object equals null
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj)) return;
            if (!EngineHost.InFrame) obj.DestroyNow();
            else if (!obj.m_destroyQueued)
            {
                obj.m_destroyQueued = true;
                EngineHost.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj)) obj.DestroyNow();
        }

        /// <summary>Tears the object down now (components get OnDisable/OnDestroy, children go too).</summary>
        internal virtual void DestroyNow() => m_destroyed = true;

        // There is one scene and it is never unloaded, so nothing needs keeping.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find<T>(includeInactive, false).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Find<T>(false, false).ToArray();

        public static T FindObjectOfType<T>() where T : Object
        {
            var found = Find<T>(false, true);
            return found.Count > 0 ? found[0] : null;
        }

        static List<T> Find<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            var result = new List<T>();
            foreach (var go in EngineHost.AllGameObjects())
            {
                if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) result.Add(g);
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && c is T t) result.Add(t);
                if (firstOnly && result.Count > 0) break;
            }
            return result;
        }
    }
}
