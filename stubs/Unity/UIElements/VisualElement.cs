/* Stand-in for UnityEngine.UIElements.VisualElement: a real element tree (hierarchy with a logical
   content container, name, USS classes, inline style, enabled state, picking mode), the panel an
   element is attached to (AttachToPanel / DetachFromPanel events), the layout rect set by the plain
   layout pass of UIToolkitLoop, the scheduler and generateVisualContent. LastPaint (not in Unity)
   keeps the MeshGenerationContext of the latest generateVisualContent call, for tests. */
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Only the layout x and y of hierarchy ancestors are added up in worldBound below, while Unity
    /// applies each element's full world transform (position, rotation and scale). contentRect
    /// returns the whole layout size at (0, 0), while Unity's content rect leaves out padding and
    /// borders.
    /// </summary>
    public class VisualElement : Focusable, IVisualElementScheduler
    {
        // Before its first layout an element sits at (0, 0) and its size is not known yet.
        static readonly Rect NotLaidOut = new Rect(0f, 0f, float.NaN, float.NaN);

        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        readonly InlineStyle inlineStyle = new InlineStyle();
        VisualElement hierarchyParent;
        internal VisualElement contentOwner;   // set on a content container: the element it holds content for
        internal List<StyleSheet> sheets;
        internal List<ScheduledItem> scheduled;
        internal bool repaintDirty = true;
        bool enabledSelfValue = true;

        public VisualElement() { }

        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style => inlineStyle;
        public IResolvedStyle resolvedStyle => new ResolvedStyle(this);
        public IPanel panel { get; private set; }
        public override FocusController focusController => panel?.focusController;
        public override bool canGrabFocus => focusable && panel != null && enabledInHierarchy;
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        public IVisualElementScheduler schedule => this;
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        public MeshGenerationContext LastPaint { get; internal set; }

        // ---- hierarchy -------------------------------------------------------------------------

        public virtual VisualElement contentContainer => this;
        public Hierarchy hierarchy => new Hierarchy(this);
        public VisualElement parent =>
            hierarchyParent != null && hierarchyParent.contentOwner != null ? hierarchyParent.contentOwner : hierarchyParent;
        public int childCount => contentContainer.children.Count;
        public VisualElement this[int index] => contentContainer.children[index];

        public void Add(VisualElement child) => contentContainer.hierarchy.Add(child);
        public void Insert(int index, VisualElement element) => contentContainer.hierarchy.Insert(index, element);
        public void Remove(VisualElement element) => contentContainer.hierarchy.Remove(element);
        public void RemoveAt(int index) => contentContainer.hierarchy.RemoveAt(index);
        public void Clear() => contentContainer.hierarchy.Clear();
        public int IndexOf(VisualElement element) => contentContainer.children.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer.children.ToArray();
        public void RemoveFromHierarchy() => hierarchyParent?.hierarchy.Remove(this);

        public T GetFirstAncestorOfType<T>() where T : VisualElement
        {
            for (VisualElement p = hierarchyParent; p != null; p = p.hierarchyParent)
                if (p is T t) return t;
            return null;
        }

        public struct Hierarchy
        {
            readonly VisualElement owner;
            internal Hierarchy(VisualElement owner) { this.owner = owner; }

            public VisualElement parent => owner.hierarchyParent;
            public int childCount => owner.children.Count;
            public VisualElement this[int index] => owner.children[index];
            public int IndexOf(VisualElement child) => owner.children.IndexOf(child);
            public IEnumerable<VisualElement> Children() => owner.children.ToArray();
            public void Add(VisualElement child) => Insert(owner.children.Count, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentException("Cannot insert null element");
                if (child == owner) throw new ArgumentException("Cannot insert element as its own child");
                VisualElement old = child.hierarchyParent;
                if (old != null)
                {
                    int at = old.children.IndexOf(child);
                    old.children.RemoveAt(at);
                    if (old == owner && at < index) index--;
                }
                owner.children.Insert(Math.Min(Math.Max(index, 0), owner.children.Count), child);
                child.hierarchyParent = owner;
                child.SetPanel(owner.panel);
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.hierarchyParent != owner) throw new ArgumentException("This VisualElement is not my child");
                RemoveAt(owner.children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                VisualElement child = owner.children[index];
                owner.children.RemoveAt(index);
                child.hierarchyParent = null;
                child.SetPanel(null);
            }

            public void Clear()
            {
                while (owner.children.Count > 0) RemoveAt(owner.children.Count - 1);
            }
        }

        // Sets the panel of this subtree, sending DetachFromPanel / AttachToPanel where it changes.
        internal void SetPanel(IPanel next)
        {
            if (panel != next)
            {
                IPanel old = panel;
                panel = next;
                if (old != null)
                {
                    old.focusController.Forget(this);
                    using (var e = DetachFromPanelEvent.GetPooled()) { e.originPanel = old; e.destinationPanel = next; e.target = this; SendEvent(e); }
                }
                if (next != null)
                {
                    repaintDirty = true;
                    using (var e = AttachToPanelEvent.GetPooled()) { e.originPanel = old; e.destinationPanel = next; e.target = this; SendEvent(e); }
                }
            }
            foreach (VisualElement c in children.ToArray())
                if (c.hierarchyParent == this) c.SetPanel(next);
        }

        // ---- classes, enabled state, visibility -------------------------------------------------

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !classes.Contains(className)) classes.Add(className);
        }

        public void RemoveFromClassList(string className) => classes.Remove(className);
        public void ToggleInClassList(string className) => EnableInClassList(className, !classes.Contains(className));
        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public IEnumerable<string> GetClasses() => classes.ToArray();

        /// <summary>
        /// This stub only stores the flag, while Unity also sets the disabled pseudo-state on the
        /// element and its descendants so that :disabled style rules apply.
        /// </summary>
        public void SetEnabled(bool value) { enabledSelfValue = value; }
        public bool enabledInHierarchy => enabledSelfValue && (hierarchyParent == null || hierarchyParent.enabledInHierarchy);

        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // ---- layout ------------------------------------------------------------------------------

        internal Rect layoutRect = NotLaidOut;
        public Rect layout => layoutRect;
        public Rect contentRect => new Rect(0f, 0f, layoutRect.width, layoutRect.height);

        public Rect worldBound
        {
            get
            {
                float x = layoutRect.x, y = layoutRect.y;
                for (VisualElement p = hierarchyParent; p != null; p = p.hierarchyParent)
                {
                    x += p.layoutRect.x;
                    y += p.layoutRect.y;
                }
                return new Rect(x, y, layoutRect.width, layoutRect.height);
            }
        }

        // ---- repaint and scheduling --------------------------------------------------------------

        public void MarkDirtyRepaint() { repaintDirty = true; }

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action<TimerState> timerUpdateEvent) => Schedule(timerUpdateEvent);
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action updateEvent) => Schedule(_ => updateEvent());

        ScheduledItem Schedule(Action<TimerState> action)
        {
            var item = new ScheduledItem(this, action);
            item.Enlist();
            return item;
        }

        /// <summary>
        /// This stub gives only the type name and #name, while Unity's ToString also appends the
        /// layout rect and the world rect.
        /// </summary>
        public override string ToString() => GetType().Name + (string.IsNullOrEmpty(name) ? "" : " #" + name);
    }

    public class VisualElementStyleSheetSet
    {
        readonly VisualElement owner;
        internal VisualElementStyleSheetSet(VisualElement owner) { this.owner = owner; }
        List<StyleSheet> List => owner.sheets ??= new List<StyleSheet>();

        public int count => owner.sheets?.Count ?? 0;
        public StyleSheet this[int index] => List[index];
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!List.Contains(styleSheet)) List.Add(styleSheet);
        }
        public bool Contains(StyleSheet styleSheet) => owner.sheets != null && owner.sheets.Contains(styleSheet);
        public bool Remove(StyleSheet styleSheet) => owner.sheets != null && owner.sheets.Remove(styleSheet);
        public void Clear() => owner.sheets?.Clear();
    }

    // A style sheet asset; nothing is parsed, elements only keep references to it.
    public class StyleSheet : ScriptableObject { }
}
