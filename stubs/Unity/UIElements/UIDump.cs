/* The renderer's stand-in (not part of Unity): a text dump of an element tree, one line per element
   indented by depth (type, #name, .classes, and the text or value of a Label, Button or TextField in
   quotes); elements with style display None are skipped with their subtree. DumpOpenDocuments dumps
   each open UIDocument by sortingOrder under a header with its GameObject's name. */
using System.Text;

namespace UnityEngine.UIElements
{
    public static class UIDump
    {
        public static string Dump(VisualElement root)
        {
            var sb = new StringBuilder();
            if (root != null) Write(root, 0, sb);
            return sb.ToString();
        }

        public static string DumpOpenDocuments()
        {
            var sb = new StringBuilder();
            foreach (UIDocument d in UIToolkitLoop.OpenDocuments())
            {
                sb.Append("== ").Append(d.gameObject.name).Append(" (sortingOrder ")
                    .Append(MeshGenerationContext.F(d.sortingOrder)).Append(") ==\n");
                Write(d.rootVisualElement, 0, sb);
            }
            return sb.ToString();
        }

        static void Write(VisualElement e, int depth, StringBuilder sb)
        {
            if (e.style.display.keyword == StyleKeyword.Undefined && e.style.display.value == DisplayStyle.None) return;
            sb.Append(' ', depth * 2).Append(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
            foreach (string c in e.GetClasses()) sb.Append(" .").Append(c);
            string text = e is TextElement t ? t.text : e is TextField f ? f.value : null;
            if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.Append('\n');
            var h = e.hierarchy;
            for (int i = 0; i < h.childCount; i++) Write(h[i], depth + 1, sb);
        }
    }
}
