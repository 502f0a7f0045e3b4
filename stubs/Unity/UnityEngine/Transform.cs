/* Stand-in for UnityEngine.Transform, RectTransform and CanvasRenderer: the Transform of a
   GameObject holds its place in the hierarchy (parent, ordered children) and a local position;
   re-parenting sends the enable/disable messages that the change of active state calls for.
   Nothing here renders, so there is no world matrix. RectTransform and CanvasRenderer are marker
   components. */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public int childCount => m_children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            for (var p = parent; p != null; p = p.m_parent)
                if (ReferenceEquals(p, this)) throw new System.InvalidOperationException("A Transform cannot be parented under itself.");
            bool wasActive = m_gameObject.activeInHierarchy;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            m_gameObject.HierarchyActiveChanged(wasActive);
        }
    }

    public class RectTransform : Transform { }

    public sealed class CanvasRenderer : Component { }
}
