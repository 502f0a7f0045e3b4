/* Stand-in for the engine's UI Toolkit panel update (no layout engine, no renderer). It drives the
   open UI documents on EngineHost.Frame: runs the scheduled items of attached elements, then a
   plain layout pass (x/y from style left/top, width/height from style or the parent's width and 0,
   the root at the screen size; GeometryChangedEvent on change), then calls generateVisualContent
   on elements marked dirty. EngineHost.Resetting clears the open documents. */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    internal static class UIToolkitLoop
    {
        static readonly List<UIDocument> open = new List<UIDocument>();

        static UIToolkitLoop()
        {
            EngineHost.Frame += OnFrame;
            EngineHost.Resetting += open.Clear;
        }

        internal static void Open(UIDocument doc) { if (!open.Contains(doc)) open.Add(doc); }
        internal static void Close(UIDocument doc) => open.Remove(doc);

        // Alive, enabled documents with a root, by sortingOrder (stable).
        internal static List<UIDocument> OpenDocuments() =>
            open.Where(d => d != null && d.isActiveAndEnabled && d.rootVisualElement != null)
                .OrderBy(d => d.sortingOrder).ToList();

        static List<VisualElement> Attached()
        {
            var all = new List<VisualElement>();
            foreach (UIDocument d in OpenDocuments()) Collect(d.rootVisualElement, all);
            return all;
        }

        static void Collect(VisualElement e, List<VisualElement> all)
        {
            all.Add(e);
            var h = e.hierarchy;
            for (int i = 0; i < h.childCount; i++) Collect(h[i], all);
        }

        static void OnFrame()
        {
            long now = ScheduledItem.NowMs;
            foreach (VisualElement e in Attached())
            {
                if (e.scheduled == null) continue;
                foreach (ScheduledItem item in e.scheduled.ToArray())
                    if (e.panel != null && Safe(() => item.Tick(now))) e.scheduled.Remove(item);
            }

            var changed = new List<(VisualElement, Rect, Rect)>();
            foreach (UIDocument d in OpenDocuments())
                Layout(d.rootVisualElement, new Rect(0f, 0f, Screen.width, Screen.height), true, changed);
            foreach (var (e, oldRect, newRect) in changed)
                using (var evt = GeometryChangedEvent.GetPooled(oldRect, newRect)) { evt.target = e; e.SendEvent(evt); }

            foreach (VisualElement e in Attached())
            {
                if (!e.repaintDirty || e.panel == null) continue;
                e.repaintDirty = false;
                if (e.generateVisualContent == null) continue;
                var ctx = new MeshGenerationContext(e);
                Safe(() => { e.generateVisualContent(ctx); return true; });
                e.LastPaint = ctx;
            }
        }

        // An exception in one callback is logged and the others still run, as in Unity.
        internal static bool Safe(System.Func<bool> f)
        {
            try { return f(); }
            catch (System.Exception ex) { Debug.LogException(ex); return false; }
        }

        static void Layout(VisualElement e, Rect parent, bool root, List<(VisualElement, Rect, Rect)> changed)
        {
            Rect r = parent;
            if (!root)
            {
                IStyle s = e.style;
                r = new Rect(Len(s.left, parent.width, 0f), Len(s.top, parent.height, 0f),
                    Len(s.width, parent.width, parent.width), Len(s.height, parent.height, 0f));
                if (e.resolvedStyle.display == DisplayStyle.None) r = new Rect(r.x, r.y, 0f, 0f);
            }
            Rect old = e.layoutRect;
            if (old.x != r.x || old.y != r.y || old.width != r.width || old.height != r.height)
            {
                e.layoutRect = r;
                changed.Add((e, old, r));
            }
            var h = e.hierarchy;
            for (int i = 0; i < h.childCount; i++) Layout(h[i], r, false, changed);
        }

        static float Len(StyleLength l, float parentSize, float fallback)
        {
            if (l.keyword != StyleKeyword.Undefined) return fallback;
            return l.value.unit == LengthUnit.Percent ? parentSize * l.value.value / 100f : l.value.value;
        }
    }
}
