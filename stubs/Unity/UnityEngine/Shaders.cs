/* Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: a Shader is a named object
   (loaded by Resources from a `.shader` file, always supported since nothing is compiled), property
   names map to stable integer ids with PropertyToID, and Material / MaterialPropertyBlock keep the
   values set on them so that callers and tests can read them back. */
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        internal Shader(string name) { this.name = name; }

        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name ?? string.Empty, out int id))
                {
                    id = s_ids.Count + 1;
                    s_ids[name ?? string.Empty] = id;
                }
                return id;
            }
        }
    }

    // Values kept by id, so that tests can read back what the game set.
    internal sealed class PropertyStore
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal void Set(int id, object v) => values[id] = v;

        internal T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
    }

    public class Material : Object
    {
        internal readonly PropertyStore m_store = new PropertyStore();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Shader shader { get; set; }

        public void SetFloat(int nameID, float value) => m_store.Set(nameID, value);
        public float GetFloat(int nameID) => m_store.Get(nameID, 0f);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyStore m_store = new PropertyStore();

        public void SetFloat(int nameID, float value) => m_store.Set(nameID, value);
        public float GetFloat(int nameID) => m_store.Get(nameID, 0f);
        public void SetVector(int nameID, Vector4 value) => m_store.Set(nameID, value);
        public Vector4 GetVector(int nameID) => m_store.Get(nameID, Vector4.zero);
    }
}
