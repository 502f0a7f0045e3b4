/* Stand-in for the UI Toolkit controls the game builds: TextElement, Label, Button (a ClickEvent
   that reaches it raises clicked), TextField (value with a ChangeEvent when it changes), ScrollView
   (viewport and content container; scrollOffset kept in its two Scrollers) and Scroller. */
using System;

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text ?? string.Empty; }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            focusable = true;
            if (clickEvent != null) clicked += clickEvent;
            RegisterCallback<ClickEvent>(_ => { if (enabledInHierarchy) clicked?.Invoke(); });
        }
    }

    public class TextField : VisualElement, INotifyValueChanged<string>
    {
        string current = string.Empty;

        public TextField() : this(null) { }
        public TextField(string label) { this.label = label; focusable = true; }

        public string label { get; set; }
        public int maxLength { get; set; } = -1;
        public string text => current;

        public string value
        {
            get => current;
            set
            {
                string previous = current;
                SetValueWithoutNotify(value);
                if (previous == current) return;
                using (ChangeEvent<string> e = ChangeEvent<string>.GetPooled(previous, current))
                {
                    e.target = this;
                    SendEvent(e);
                }
            }
        }

        public void SetValueWithoutNotify(string newValue)
        {
            newValue ??= string.Empty;
            current = maxLength >= 0 && newValue.Length > maxLength ? newValue.Substring(0, maxLength) : newValue;
        }
    }

    public class Scroller : VisualElement
    {
        float current;

        public event Action<float> valueChanged;
        public float lowValue { get; set; }
        public float highValue { get; set; }

        // Not clamped to lowValue..highValue: there is no layout engine to size the content.
        public float value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                valueChanged?.Invoke(value);
            }
        }
    }

    public class ScrollView : VisualElement
    {
        readonly VisualElement content;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            content = new VisualElement { name = "unity-content-container", contentOwner = this };
            hierarchy.Add(contentViewport);
            contentViewport.hierarchy.Add(content);
            // Unlike Unity's ScrollView, which adds both scrollers to its hierarchy beside the
            // viewport, this stub never adds them to the hierarchy. They have no parent, panel or
            // layout, and they receive no dispatched events.
            verticalScroller = new Scroller();
            horizontalScroller = new Scroller();
        }

        public ScrollViewMode mode { get; set; }
        public override VisualElement contentContainer => content;
        public VisualElement contentViewport { get; }
        public Scroller verticalScroller { get; }
        public Scroller horizontalScroller { get; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set
            {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }

        // Scrolls the least needed to bring the child's laid-out rect into the viewport.
        public void ScrollTo(VisualElement child)
        {
            // Here a null child returns without doing anything, whereas Unity's ScrollTo throws
            // ArgumentNullException.
            if (child == null) return;
            Rect c = child.ChangeCoordinatesTo(content, new Rect(0f, 0f, child.layout.width, child.layout.height));
            Rect v = contentViewport.layout;
            if (float.IsNaN(c.x) || float.IsNaN(v.width)) return;
            Vector2 o = scrollOffset;
            if (c.y < o.y) o.y = c.y;
            else if (c.y + c.height > o.y + v.height) o.y = c.y + c.height - v.height;
            if (c.x < o.x) o.x = c.x;
            else if (c.x + c.width > o.x + v.width) o.x = c.x + c.width - v.width;
            scrollOffset = o;
        }
    }
}
