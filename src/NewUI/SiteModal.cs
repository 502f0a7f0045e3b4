/*
 * A titled modal sheet over a scrim, on its own UI document, for content built elsewhere. Show
 * replaces what it showed; the close button, the scrim, a downward fling or Escape (the scrim)
 * closes it and lets taps through again.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public static class SiteModal
    {
        private const float SortingOrder = 80f;
        private static UIDocument document;
        private static VisualElement scrim, sheet;

        public static void Show(string title, VisualElement content, string sheetClass)
        {
            if (document == null)
            {
                var go = new GameObject("SiteModal");
                Object.DontDestroyOnLoad(go);
                document = go.AddComponent<UIDocument>();
                document.sortingOrder = SortingOrder;
            }
            UITK.CancelClose(sheet);
            VisualElement root = document.rootVisualElement;
            root.Clear();
            root.pickingMode = PickingMode.Position;
            scrim = UITK.E("scrim on");
            UITK.OnClick(scrim, Close);
            root.Add(scrim);
            sheet = UITK.E("sheet site-modal on " + sheetClass);
            var head = UITK.E("sh-head");
            var titleCol = UITK.E();
            titleCol.style.flexGrow = 1;
            titleCol.Add(UITK.L("h3", title));
            head.Add(titleCol);
            head.Add(UITK.CloseBtn(Close));
            sheet.Add(head);
            ScrollView scroll = UITK.SheetScroll();
            scroll.style.flexGrow = 1;
            scroll.Add(content);
            sheet.Add(scroll);
            UITK.EnableSheetSwipe(scroll, sheet, Close);
            root.Add(sheet);
            UITK.SheetIn(sheet);
        }

        private static void Close()
        {
            VisualElement root = document.rootVisualElement;
            UITK.CloseSheet(scrim, sheet, () =>
            {
                root.Clear();
                root.pickingMode = PickingMode.Ignore;
            });
        }
    }
}
