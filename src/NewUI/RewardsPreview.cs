/*
 * The prize preview popup: a sheet over a scrim with a title, a subtitle and one cell per prize
 * (a card thumbnail, a currency or a card back, and its label), plus an optional call-to-action
 * such as "Claim all (n)". Server reward lines ("<sprite name=clintz> 500 Clintz", "card:12 Vex")
 * become cells through FromServerLine. The popup has its own UI document above the screens, whose
 * root takes clicks only while the popup is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public static class RewardsPreview
    {
        public class Prize
        {
            public VisualElement Visual;
            public string Label;
            public bool Komik;
        }

        const float SortingOrder = 60f;
        static readonly Regex CardRx = new Regex("card:(\\d+)");
        static readonly Regex IconRx = new Regex("<sprite name=\"?([a-z]+)");
        static readonly Regex TagRx = new Regex("<[^>]*>|card:\\d+");
        static readonly HashSet<string> Currencies = new HashSet<string> { "clintz", "credits", "xp" };
        static UIDocument document;

        public static void ShowServerLines(string title, string subtitle, List<string> lines, string actionLabel = null, Action onAction = null)
        {
            var prizes = (lines ?? new List<string>()).Where(l => !string.IsNullOrWhiteSpace(l)).Select(FromServerLine).ToList();
            Show(title, subtitle, prizes, actionLabel, onAction, null, null);
        }

        /// <summary>Opens the popup; extra goes under the prizes, onClosed runs once it has closed.</summary>
        public static void Show(string title, string subtitle, List<Prize> prizes, string ctaLabel, Action onCta, VisualElement extra, Action onClosed)
        {
            VisualElement root = Root();
            root.Clear();
            var scrim = UITK.E("scrim on");
            var sheet = UITK.E("sheet gp-sheet rwp-sheet on");
            void Close() => UITK.CloseSheet(scrim, sheet, () =>
            {
                scrim.RemoveFromHierarchy();
                sheet.RemoveFromHierarchy();
                root.pickingMode = PickingMode.Ignore;
                onClosed?.Invoke();
            });
            root.pickingMode = PickingMode.Position;
            UITK.OnClick(scrim, Close);
            root.Add(scrim);

            var head = UITK.E("sh-head");
            head.Add(UITK.L("h3 rwp-title", title));
            head.Add(UITK.CloseBtn(Close));
            sheet.Add(head);
            if (!string.IsNullOrEmpty(subtitle)) sheet.Add(UITK.RichText("rwp-sub", subtitle));
            var grid = UITK.E("rwp-grid");
            foreach (Prize p in prizes)
            {
                var cell = UITK.E("rwp-cell");
                if (p.Visual != null) cell.Add(p.Visual);
                cell.Add(UITK.L(p.Komik ? "rwp-l komik" : "rwp-l", p.Label ?? ""));
                grid.Add(cell);
            }
            sheet.Add(grid);
            if (extra != null) sheet.Add(extra);
            if (!string.IsNullOrEmpty(ctaLabel) && onCta != null)
                sheet.Add(UITK.Btn("gbtn komik block rwp-cta", ctaLabel, () => { Close(); onCta(); }));
            root.Add(sheet);
            UITK.SheetIn(sheet);
        }

        /// <summary>A blank card back showing the named icons.</summary>
        public static VisualElement CardBack(string[] icons)
        {
            var back = UITK.E("card-back");
            foreach (string icon in icons) back.Add(UITK.RichText("card-back-ic", "<sprite name=" + icon + ">", 40));
            return back;
        }

        /// <summary>One cell from a reward line: its card (when in the collection, else a card back),
        /// its currency, or a card back with its icon; the label is the line without its tags.</summary>
        public static Prize FromServerLine(string line)
        {
            string label = TagRx.Replace(line ?? "", "").Trim();
            var cards = CardRx.Matches(line ?? "");
            if (cards.Count > 0)
            {
                Card card = null;
                if (cards.Count == 1 && CardsDB.Instance != null)
                    CardsDB.Instance.CollectionCards.TryGetValue(int.Parse(cards[0].Groups[1].Value), out card);
                return card != null
                    ? new Prize { Visual = UITK.CardThumb(card, card.Level, "rwp-card", false), Label = card.Name }
                    : new Prize { Visual = CardBack(Array.Empty<string>()), Label = label };
            }
            var icon = IconRx.Match(line ?? "");
            if (!icon.Success) return new Prize { Visual = UITK.L("fa rwp-gift", "\uf06b"), Label = label, Komik = true };
            string name = icon.Groups[1].Value;
            VisualElement visual = Currencies.Contains(name)
                ? RewardAnim.Element(name, 0d, "rwp-cur-anim", true) ?? UITK.RichText("rwp-cur", "<sprite name=" + name + ">", 56)
                : CardBack(new[] { name });
            return new Prize { Visual = visual, Label = label, Komik = true };
        }

        // The popup's own document, awake at once (its root exists as soon as it is made).
        static VisualElement Root()
        {
            if (document == null)
            {
                var go = new GameObject("RewardsPreview");
                go.SetActive(false);
                document = go.AddComponent<UIDocument>();
                document.sortingOrder = SortingOrder;
                go.SetActive(true);
            }
            return document.rootVisualElement;
        }
    }
}
