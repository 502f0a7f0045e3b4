/* Stand-in for UQueryExtensions (Q, Q<T>, Query<T> by name and class, depth-first from the element
   itself), UQueryBuilder, VisualElementExtensions (coordinate changes through worldBound, manipulators)
   and the manipulator base classes. */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) =>
            Q<VisualElement>(e, name, className);

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            foreach (T t in e.Query<T>(name, className)) return t;
            return null;
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) =>
            new UQueryBuilder<VisualElement>(e, name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            new UQueryBuilder<T>(e, name, className);
    }

    public struct UQueryBuilder<T> : IEnumerable<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name, className;

        internal UQueryBuilder(VisualElement root, string name, string className)
        {
            this.root = root;
            this.name = name;
            this.className = className;
        }

        public T First() { foreach (T t in this) return t; return null; }
        public List<T> ToList() => new List<T>(this);
        public void ForEach(Action<T> funcCall) { foreach (T t in ToList()) funcCall(t); }

        public IEnumerator<T> GetEnumerator()
        {
            if (root == null) yield break;
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                if (e is T t && (name == null || e.name == name) && (className == null || e.ClassListContains(className)))
                    yield return t;
                var h = e.hierarchy;
                for (int i = h.childCount - 1; i >= 0; i--) stack.Push(h[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class VisualElementExtensions
    {
        static Vector2 Origin(VisualElement e)
        {
            Rect wb = e.worldBound;
            return new Vector2(wb.x, wb.y);
        }

        /// <summary>
        /// Only the worldBound origin is added or subtracted here, so the scale and rotation of the
        /// element and its ancestors are ignored, while Unity applies the whole world transform;
        /// e.g. a point (5, 5) in an element whose worldBound starts at (100, 40) becomes (105, 45)
        /// at any scale.
        /// </summary>
        public static Vector2 LocalToWorld(this VisualElement ele, Vector2 p) { Vector2 o = Origin(ele); return new Vector2(p.x + o.x, p.y + o.y); }
        public static Vector2 WorldToLocal(this VisualElement ele, Vector2 p) { Vector2 o = Origin(ele); return new Vector2(p.x - o.x, p.y - o.y); }
        public static Rect LocalToWorld(this VisualElement ele, Rect r) { Vector2 o = Origin(ele); return new Rect(r.x + o.x, r.y + o.y, r.width, r.height); }
        public static Rect WorldToLocal(this VisualElement ele, Rect r) { Vector2 o = Origin(ele); return new Rect(r.x - o.x, r.y - o.y, r.width, r.height); }

        public static Vector2 ChangeCoordinatesTo(this VisualElement src, VisualElement dest, Vector2 point) =>
            dest.WorldToLocal(src.LocalToWorld(point));

        public static Rect ChangeCoordinatesTo(this VisualElement src, VisualElement dest, Rect rect) =>
            dest.WorldToLocal(src.LocalToWorld(rect));

        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) manipulator.target = ele;
        }
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        VisualElement current;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => current;
            set
            {
                if (current != null) UnregisterCallbacksFromTarget();
                current = value;
                if (current != null) RegisterCallbacksOnTarget();
            }
        }
    }

    /// <summary>
    /// This stub's PointerManipulator is empty, while Unity's has an activators filter list and
    /// CanStartManipulation and CanStopManipulation checks.
    /// </summary>
    public abstract class PointerManipulator : Manipulator { }
}
