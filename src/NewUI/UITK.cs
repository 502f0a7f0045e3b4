/*
 * The UI Toolkit builder the screens share: elements, labels, buttons, bars and rich text with
 * their USS classes; click, drag-scroll and sheet gestures; sheet slide-in and slide-out; safe-area
 * insets; live countdowns; player avatars, card thumbnails and remote images; and small style
 * helpers. Everything is a plain element tree; the stylesheets give it its look.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    /// <summary>
    /// Builds the plain UI Toolkit element trees the screens share, adds click, keyboard,
    /// drag-scroll and sheet-swipe input, and plays the sheet slide-in and slide-out. Four pieces
    /// of static state are shared across calls: close callbacks still waiting per sheet, drag state
    /// per scroll view, cached gradient textures keyed by their colour string, and one persistent
    /// object that remote image loads run on. A close started by CloseSheet stays pending until its
    /// delay ends, and CancelClose can stop it in the meantime. Countdowns and the screen-top
    /// watcher keep themselves current through the element scheduler.
    /// </summary>
    public static class UITK
    {
        /// <summary>Drag distance (px) or fling speed (px/s) past which a sheet swipe closes it.</summary>
        const float SwipeCloseDistance = 120f, SwipeCloseSpeed = 900f;

        /// <summary>
        /// Maps a sheet to its scheduled close callback; being a weak table, an entry does not keep
        /// a discarded sheet alive.
        /// </summary>
        static readonly ConditionalWeakTable<VisualElement, IVisualElementScheduledItem> pendingClose = new ConditionalWeakTable<VisualElement, IVisualElementScheduledItem>();
        /// <summary>
        /// One DragScroll per scroll view: EnableDragScroll creates it on first use and
        /// StopDragScroll looks it up.
        /// </summary>
        static readonly ConditionalWeakTable<ScrollView, DragScroll> dragScrolls = new ConditionalWeakTable<ScrollView, DragScroll>();
        /// <summary>
        /// Keyed by the exact CSV string, so "#a,#b" and "#a, #b" build separate textures.
        /// </summary>
        static readonly Dictionary<string, Texture2D> gradients = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Created on the first remote load and kept across scene loads; every download is started
        /// on it.
        /// </summary>
        static GameObject remoteLoader;

        // === Elements ===
        public static VisualElement E(string classes = null) => Classed(new VisualElement(), classes);

        public static Label L(string classes, string text) => Classed(new Label(text), classes);

        public static Label Btn(string classes, string text, Action onClick)
        {
            var b = L(classes, text);
            b.focusable = true;
            OnClick(b, onClick);
            return b;
        }

        /// <summary>A bar whose "fill" child is ratio × 100 % wide.</summary>
        public static VisualElement Bar(float ratio)
        {
            var bar = E("bar");
            var fill = E("fill");
            // The ratio is clamped, so 1.5 fills 100 % and -0.2 fills 0 %.
            fill.style.width = Length.Percent(Mathf.Clamp01(ratio) * 100f);
            bar.Add(fill);
            return bar;
        }

        /// <summary>A label that keeps its rich-text tags (sprites, fonts, sizes) for the text renderer.</summary>
        public static VisualElement RichText(string classes, string text, float size = 0)
        {
            var l = L(classes, text);
            l.AddToClassList("rich");
            // A size of 0 or less leaves the stylesheet's font size.
            if (size > 0) l.style.fontSize = size;
            return l;
        }

        /// <summary>
        /// Any '&lt;' sends the text down the rich path, e.g. "5 &lt;sprite name=xp&gt;"; null text
        /// takes the plain label.
        /// </summary>
        public static VisualElement TextOrRich(string classes, string text) =>
            text != null && text.IndexOf('<') >= 0 ? RichText(classes, text) : L(classes, text);

        public static VisualElement NotifDot(string classes) => E("notif-dot " + classes);

        public static VisualElement CloseBtn(Action onClose) => Btn("close-btn fas", "\uf00d", onClose);

        static T Classed<T>(T ve, string classes) where T : VisualElement
        {
            // Empty entries are dropped, so "countdown " + null yields only the "countdown" class.
            if (!string.IsNullOrEmpty(classes))
                foreach (string c in classes.Split(' ', StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
            return ve;
        }

        // === Input ===
        /// <summary>A click on a disabled element does nothing; a handled click goes no further up.</summary>
        public static void OnClick(VisualElement ve, Action onClick)
        {
            ve.RegisterCallback<ClickEvent>(e =>
            {
                // Checked at click time, so disabling the element later also silences it.
                if (!ve.enabledInHierarchy) return;
                // Stops the click here, so a clickable element nested in another clickable one
                // does not fire both.
                e.StopPropagation();
                onClick?.Invoke();
            });
        }

        /// <summary>Focusable, and Enter or Space clicks it.</summary>
        public static void MakeNavigable(VisualElement ve)
        {
            ve.focusable = true;
            ve.RegisterCallback<KeyDownEvent>(e =>
            {
                if (e.keyCode != KeyCode.Return && e.keyCode != KeyCode.KeypadEnter && e.keyCode != KeyCode.Space) return;
                // Sends a synthetic click aimed at the element so handlers added through OnClick
                // run; the using block returns the pooled event.
                using (var click = ClickEvent.GetPooled()) { click.target = ve; ve.SendEvent(click); }
            });
        }

        public static bool TouchFirst => Application.isMobilePlatform;

        /// <summary>A touch screen whose short side is under 600 dp.</summary>
        public static bool PhoneLayout => TouchFirst && Mathf.Min(Screen.width, Screen.height) * 160f / Mathf.Max(1f, Screen.dpi) < 600f;

        // === Scrolling ===
        sealed class DragScroll
        {
            public bool Down;
            public Vector2 Last, Velocity;
            public float LastTime;
            public IVisualElementScheduledItem Glide;
        }

        /// <summary>Pointer drags scroll the view; on release it glides on and slows down.</summary>
        public static void EnableDragScroll(ScrollView sv)
        {
            var d = dragScrolls.GetValue(sv, _ => new DragScroll());
            bool horizontal = sv.mode == ScrollViewMode.Horizontal;
            sv.RegisterCallback<PointerDownEvent>(e =>
            {
                // A new press halts any glide still running, so touching the content stops it.
                StopDragScroll(sv);
                d.Down = true;
                d.Last = e.position;
                d.LastTime = Time.realtimeSinceStartup;
            });
            sv.RegisterCallback<PointerMoveEvent>(e =>
            {
                if (!d.Down) return;
                Vector2 delta = (Vector2)e.position - d.Last;
                // Floored at 1 ms so two moves with no time between them cannot divide by zero.
                float dt = Mathf.Max(0.001f, Time.realtimeSinceStartup - d.LastTime);
                d.Last = e.position;
                d.LastTime = Time.realtimeSinceStartup;
                // Only the axis of the view's mode is kept; any mode other than Horizontal scrolls
                // vertically.
                delta = horizontal ? new Vector2(delta.x, 0f) : new Vector2(0f, delta.y);
                d.Velocity = delta / dt;
                // Content follows the finger: dragging down 30 px lowers the offset by 30, never
                // below 0.
                sv.scrollOffset = new Vector2(Mathf.Max(0f, sv.scrollOffset.x - delta.x), Mathf.Max(0f, sv.scrollOffset.y - delta.y));
            });
            sv.RegisterCallback<PointerUpEvent>(e =>
            {
                if (!d.Down) return;
                d.Down = false;
                d.Glide = sv.schedule.Execute(() =>
                {
                    // Every 16 ms tick keeps 90 % of the speed; from 1000 px/s it falls under 10
                    // px/s after 44 ticks, about 0.7 s.
                    d.Velocity *= 0.9f;
                    sv.scrollOffset = new Vector2(Mathf.Max(0f, sv.scrollOffset.x - d.Velocity.x * 0.016f), Mathf.Max(0f, sv.scrollOffset.y - d.Velocity.y * 0.016f));
                    if (d.Velocity.magnitude < 10f) StopDragScroll(sv);
                }).Every(16);
            });
        }

        public static void StopDragScroll(ScrollView sv)
        {
            // Does nothing for a view that never had drag scrolling enabled.
            if (sv == null || !dragScrolls.TryGetValue(sv, out var d)) return;
            d.Glide?.Pause();
            d.Glide = null;
            d.Velocity = Vector2.zero;
        }

        public static void SafeScrollTo(ScrollView sv, VisualElement target)
        {
            // Scrolling waits for a target that is attached and laid out; before the first layout
            // its width is NaN.
            if (sv == null || target == null || target.panel == null || float.IsNaN(target.layout.width)) return;
            sv.ScrollTo(target);
        }

        public static IVisualElementScheduledItem Once(VisualElement ve, Action action, long delayMs) =>
            ve.schedule.Execute(action).StartingIn(delayMs);

        // === Sheets ===
        public static ScrollView SheetScroll(string classes = null)
        {
            var sv = Classed(new ScrollView(ScrollViewMode.Vertical), "sheet-scroll " + classes);
            // Scrollbars are only hidden; the view still scrolls.
            sv.verticalScrollerVisibility = ScrollerVisibility.Hidden;
            sv.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
            return sv;
        }

        /// <summary>Pulling down past the top of the scroll drags the sheet; a long or fast pull closes it.</summary>
        public static void EnableSheetSwipe(ScrollView scroll, VisualElement sheet, Action onClose)
        {
            bool down = false;
            float startY = 0f, startTime = 0f, pull = 0f;
            // A pull counts only if the content is at its top when pressed; otherwise the press
            // just scrolls.
            scroll.RegisterCallback<PointerDownEvent>(e => { down = scroll.scrollOffset.y <= 0f; startY = e.position.y; startTime = Time.realtimeSinceStartup; pull = 0f; });
            scroll.RegisterCallback<PointerMoveEvent>(e =>
            {
                if (!down) return;
                // Upward movement clamps to 0, so the sheet never rises above its place.
                pull = Mathf.Max(0f, e.position.y - startY);
                sheet.style.translate = new Translate(0f, pull);
            });
            scroll.RegisterCallback<PointerUpEvent>(e =>
            {
                if (!down) return;
                down = false;
                // Speed is averaged over the whole press: 60 px in 0.05 s is 1200 px/s and closes
                // despite being under 120 px, while 100 px over 0.5 s is 200 px/s and the sheet
                // stays.
                float speed = pull / Mathf.Max(0.001f, Time.realtimeSinceStartup - startTime);
                // The sheet snaps back first; onClose then slides it out through its own close
                // path.
                sheet.style.translate = new Translate(0f, 0f);
                if (pull > SwipeCloseDistance || (pull > 0f && speed > SwipeCloseSpeed)) onClose?.Invoke();
            });
        }

        public static void SheetIn(VisualElement sheet)
        {
            sheet.RemoveFromClassList("closing");
            // The sheet starts one full height down and moves to 0 a frame later, so the two
            // positions are separate style changes.
            sheet.style.translate = new Translate(0f, Length.Percent(100f));
            Once(sheet, () => sheet.style.translate = new Translate(0f, 0f), 16);
        }

        /// <summary>Slides the sheet out and fades the scrim, then calls onClosed after the delay.</summary>
        public static void CloseSheet(VisualElement scrim, VisualElement sheet, Action onClosed, int delayMs = 240)
        {
            scrim?.AddToClassList("closing");
            // With no sheet, onClosed runs at once, with no delay.
            if (sheet == null) { onClosed?.Invoke(); return; }
            // A second close on the same sheet replaces the first, whose onClosed then never runs.
            CancelClose(sheet);
            sheet.AddToClassList("closing");
            sheet.style.translate = new Translate(0f, Length.Percent(100f));
            // Stored so CancelClose can stop it, as SiteModal.Show does before rebuilding; the
            // default delay is 240 ms.
            pendingClose.Add(sheet, Once(sheet, () =>
            {
                // The entry goes before onClosed runs, so a close started from inside onClosed can
                // register its own.
                pendingClose.Remove(sheet);
                scrim?.RemoveFromClassList("closing");
                sheet.RemoveFromClassList("closing");
                onClosed?.Invoke();
            }, delayMs));
        }

        public static void CancelClose(VisualElement sheet)
        {
            if (sheet == null || !pendingClose.TryGetValue(sheet, out var item)) return;
            item.Pause();
            pendingClose.Remove(sheet);
            // Only the sheet loses "closing"; the scrim keeps whatever class it has.
            sheet.RemoveFromClassList("closing");
        }

        public static void ClearDock(VisualElement ve) => ve.AddToClassList("clear-dock");

        // === Safe area ===
        /// <summary>Panel units per screen pixel for the root's panel (1 before layout).</summary>
        static float PanelScale(VisualElement root)
        {
            // Panel height over screen pixel height: a 960-unit panel on a 1920 px screen gives
            // 0.5; NaN or 0 before layout gives 1.
            float h = root.worldBound.height;
            return float.IsNaN(h) || h <= 0f ? 1f : h / Screen.height;
        }

        public static void GetSafeArea(VisualElement root, out float top, out float bottom)
        {
            Rect safe = Screen.safeArea;
            float k = PanelScale(root);
            // The safe area is in pixels from the bottom-left, so the top inset is height minus
            // yMax: 2400 − 2310 = 90 px, or 45 units at a scale of 0.5.
            top = (Screen.height - safe.yMax) * k;
            bottom = safe.yMin * k;
        }

        public static void GetSafeAreaSides(VisualElement root, out float left, out float right)
        {
            Rect safe = Screen.safeArea;
            float k = PanelScale(root);
            // Left inset is xMin; right is the width minus xMax.
            left = safe.xMin * k;
            right = (Screen.width - safe.xMax) * k;
        }

        public static float ScreenTop(VisualElement root)
        {
            GetSafeArea(root, out float top, out _);
            return top;
        }

        /// <summary>Checks the screen-top inset twice a second (rotation, resize) and calls back on a change.</summary>
        public static void BindScreenTop(VisualElement root, Action onChange)
        {
            float last = ScreenTop(root);
            // The scheduled item is not kept, so this check cannot be paused from here.
            root.schedule.Execute(() =>
            {
                float now = ScreenTop(root);
                // Changes under half a unit are ignored so rounding jitter does not call back.
                if (Mathf.Abs(now - last) < 0.5f) return;
                last = now;
                onChange();
            }).Every(500);
        }

        // === Time ===
        /// <summary>A label showing the time left, redrawn every second; empty once it is over.</summary>
        public static VisualElement Countdown(Func<long> secondsLeft, bool withIcon = false, string classes = null)
        {
            var l = L("countdown " + classes, "");
            void Tick()
            {
                // Once the time is up the text is empty, but the ticks keep running.
                long left = secondsLeft();
                // Remaining seconds become an absolute target by adding the current timestamp,
                // optionally behind an icon glyph.
                l.text = left <= 0 ? "" : (withIcon ? "\uf252 " : "")
                    + AcuteText.GetTimerTextFromTimestamp(AcuteUtils.Timestamp + left, true, -1, true, true);
            }
            Tick();
            l.schedule.Execute(Tick).Every(1000);
            return l;
        }

        public static VisualElement CountdownCases(long targetUnixSeconds, int maximumComponentCount = 3)
        {
            var l = L("countdown", "");
            // The target is fixed and the component count is passed through, where Countdown
            // passes -1; there is no empty-when-over case here.
            void Tick() => l.text = AcuteText.GetTimerTextFromTimestamp(targetUnixSeconds, true, maximumComponentCount, true, true);
            Tick();
            l.schedule.Execute(Tick).Every(1000);
            return l;
        }

        // === Players, cards and images ===
        public static VisualElement Avatar(Player p, string classes)
        {
            var av = E("avatar " + classes);
            // With a null player the avatar is an empty element with its classes.
            if (p != null) LoadRemote(p.PictureURL, av);
            return av;
        }

        public static VisualElement CertBadge(Player p) =>
            p != null && p.Certified ? L("cert-badge fas", "\uf336") : null; // fa-certificate

        /// <summary>The framed ring of a grade, when its art exists.</summary>
        public static VisualElement AvatarFrameOverlay(string gradeCode)
        {
            // An empty code skips the lookup; missing art returns null, so callers must check
            // before adding.
            var art = string.IsNullOrEmpty(gradeCode) ? null : Resources.Load<Texture2D>("UITK/Frames/" + gradeCode);
            if (art == null) return null;
            var ring = E("avatar-frame");
            ring.style.backgroundImage = new StyleBackground(art);
            ring.pickingMode = PickingMode.Ignore;
            return ring;
        }

        /// <summary>The card's picture (Resources "Cards/ID" when present), its level and, when asked, its name.</summary>
        public static VisualElement CardThumb(Card card, int level, string classes, bool withName)
        {
            var thumb = E("card-thumb " + classes);
            var art = Resources.Load<Texture2D>("Cards/" + card.ID);
            if (art != null) thumb.style.backgroundImage = new StyleBackground(art);
            // One star per level, at least one: level 3 gives three, level 0 still one.
            thumb.Add(L("card-lvl", new string('\u2605', Mathf.Max(1, level))));
            if (withName) thumb.Add(L("card-name komik", card.Name));
            return thumb;
        }

        /// <summary>Downloads the image into the target's background once the target is still shown;
        /// the placeholder stands until then, and onLoaded follows the image.</summary>
        public static void LoadRemote(string url, VisualElement target, Texture2D placeholder = null, bool cover = false, Action onLoaded = null)
        {
            if (placeholder != null) target.style.backgroundImage = new StyleBackground(placeholder);
            if (string.IsNullOrEmpty(url)) return;
            if (remoteLoader == null)
            {
                remoteLoader = new GameObject("UITK.LoadRemote");
                UnityEngine.Object.DontDestroyOnLoad(remoteLoader);
            }
            TextureAPI.LoadTexture(remoteLoader, url, tex =>
            {
                // A target that left its panel before the download ended, or a result that is not
                // a Texture2D, is ignored.
                if (target.panel == null || !(tex is Texture2D t)) return;
                target.style.backgroundImage = new StyleBackground(t);
                // Cover scaling is set only with the loaded image, not with the placeholder.
                if (cover) target.style.unityBackgroundScaleMode = ScaleMode.ScaleAndCrop;
                target.AddToClassList("loaded");
                onLoaded?.Invoke();
            });
        }

        // === Style ===
        /// <summary>A vertical gradient through the CSS colours ("#241a3a,#14101e"), top to bottom.</summary>
        public static void SetGradient(VisualElement ve, string cssColorsCsv)
        {
            // A cached texture that has been destroyed compares equal to null and is rebuilt.
            if (!gradients.TryGetValue(cssColorsCsv, out var tex) || tex == null)
            {
                string[] hex = cssColorsCsv.Split(',');
                const int h = 32;
                tex = new Texture2D(1, h, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                for (int i = 0; i < h; i++)
                {
                    // Row 0 is the bottom, so pos runs from the last colour index down to 0 at the
                    // top; with two colours, i = 0 gives pos 1 (second colour) and i = 31 gives
                    // pos 0 (first colour).
                    float pos = (1f - (float)i / (h - 1)) * (hex.Length - 1);
                    // The min keeps j + 1 in range when pos equals the last index.
                    int j = Mathf.Min(hex.Length - 2, (int)pos);
                    // A single colour fills every row; interpolating would need a second one.
                    tex.SetPixel(0, i, hex.Length == 1 ? Hex(hex[0]) : Color.Lerp(Hex(hex[j]), Hex(hex[j + 1]), pos - j));
                }
                // No mipmaps are regenerated, and the texture's CPU copy is released once
                // uploaded.
                tex.Apply(false, true);
                gradients[cssColorsCsv] = tex;
            }
            ve.style.backgroundImage = new StyleBackground(tex);
        }

        static Color Hex(string css)
        {
            // Only the low 24 bits are used and alpha is always 1: "#241a3a" gives red 0x24/255.
            uint v = uint.Parse(css.Trim().TrimStart('#'), NumberStyles.HexNumber);
            return new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
        }

        public static void ApplyGoldRelief(VisualElement ve)
        {
            ve.AddToClassList("gold-relief");
            ve.style.color = new Color(1f, 0.86f, 0.42f);
            ve.style.unityTextOutlineColor = new Color(0.45f, 0.27f, 0.05f);
            ve.style.unityTextOutlineWidth = 0.6f;
            // These inline styles override the stylesheet's values for the same properties.
            ve.style.textShadow = new TextShadow { offset = new Vector2(0f, 2f), blurRadius = 0f, color = new Color(0.3f, 0.17f, 0f) };
        }

        public static Color Alpha(Color c, float a) => new Color(c.r, c.g, c.b, a);
    }
}
