/*
 * Paints mission state that a presenter owns onto a UI Toolkit document: a sliding toast, an
 * objective list sheet and a contract sheet. Awake builds the presenter from the Data and
 * Navigation adapters, subscribes to its Changed flags and picks a composition for the current
 * platform. Start waits for the document root and then mounts the composition, and MountToast,
 * reachable through the host interface, builds the toast, scrim and sheet and sets built. Public
 * entry points do nothing until built and only forward to the presenter, whose change flags route
 * back to RenderToast, FadeOutToast or RenderObjectiveList. Both sheets share listTitle and
 * listBody, so whichever is shown last replaces the other's content.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using Action = System.Action;
using NewUI;
using UR.Bootstrap;
using UR.Game.Screens;
using UR.Game.Screens.ProgressedMissions;

/// <summary>
/// In-game UI Toolkit host for progressed missions: the sliding mission toast, the objective list sheet and
/// the Kate contract sheet. It forwards every request to the owning
/// <see cref="ProgressedMissionsPresenter"/> and repaints on its change events.
/// </summary>
public class ProgressedMissionsUITKView : MonoBehaviour, IProgressedMissionsUITKViewCompositionHost
{
    /// <summary>
    /// Awake sets this, so the most recent view to wake overwrites any earlier one.
    /// </summary>
    public static ProgressedMissionsUITKView Instance;
    /// <summary>The presenter owning every piece of mission state; this view only paints what it says.</summary>
    public ProgressedMissionsPresenter Presenter => presenter;
    /// <summary>Returns true while a mission toast is on screen (the presenter's toast state).</summary>
    public bool IsShowing => presenter.Showing;

    /// <summary>
    /// Created in Awake. Every public member reads it, so they assume Awake has already run.
    /// </summary>
    private ProgressedMissionsPresenter presenter;
    /// <summary>
    /// Chosen per platform in Awake. It mounts the view and supplies the fixed offsets used when
    /// the toast sits on the fight result.
    /// </summary>
    private IProgressedMissionsUITKViewComposition composition;

    /// <summary>
    /// The explicit implementation lets the composition trigger the build without exposing it on
    /// the view's public surface.
    /// </summary>
    void IProgressedMissionsUITKViewCompositionHost.MountToast()
    {
        MountToast();
    }

    private IProgressedMissionsUITKViewComposition CreateComposition(UiPlatform platform)
    {
        return global::UR.Game.Screens.UiCompositions.Create<IProgressedMissionsUITKViewCompositionHost, IProgressedMissionsUITKViewComposition>(platform, this);
    }
    [Header("UI Toolkit")]
    [SerializeField] private UIDocument document;
    /// <summary>
    /// Optional. MountToast adds it only if the root does not already carry it, so a rebuild never
    /// adds it twice.
    /// </summary>
    [SerializeField] private StyleSheet themeStyleSheet;
    /// <summary>
    /// All null until MountToast runs, which is why the public methods check built first.
    /// </summary>
    private VisualElement root, toast, scrim, sheet, listBody;
    private ScrollView scroll;
    private bool built;
    /// <summary>
    /// Handle of the pending automatic dismiss. Each render and fade pauses it, so an older toast's
    /// timer cannot dismiss a newer one.
    /// </summary>
    private IVisualElementScheduledItem autoHide;
    private NewUI.DragHandleManipulator drag;
    private Label grip;
    /// <summary>
    /// Vertical animation offset that is added on top of the drag offset. For example, a drag of
    /// (30, 40) with animY at -12 translates the toast by (30, 28).
    /// </summary>
    private float animY;

    private void SetAnimY(float y) { animY = y; ApplyTranslate(); }
    private void ApplyTranslate()
    {
        // Before MountToast creates drag, only the animation offset applies.
        Vector2 p = drag != null ? drag.Offset : Vector2.zero;
        toast.style.translate = new StyleTranslate(new Translate(p.x, p.y + animY));
    }

    private void Awake()
    {
        Instance = this;
        presenter = new ProgressedMissionsPresenter(new Data(), new Navigation());
        presenter.Changed += OnPresenterChanged;
        composition = CreateComposition(NewUI.UiPlatforms.Current());
    }

    private void OnDestroy()
    {
        presenter?.Dispose();
    }

    /// <summary>
    /// Runs as a coroutine and polls once per frame until a document is assigned and its root
    /// exists, then mounts.
    /// </summary>
    private IEnumerator Start()
    {
        while (document == null || document.rootVisualElement == null)
            yield return null;
        composition.Mount();
    }

    /// <summary>
    /// change is a bit set, so several parts can repaint in one event. For example, Toast plus
    /// Dismissed first renders the toast and then starts its fade.
    /// </summary>
    private void OnPresenterChanged(ProgressedMissionsChange change)
    {
        if ((change & ProgressedMissionsChange.Toast) != 0) RenderToast(presenter.Current);
        if ((change & ProgressedMissionsChange.Dismissed) != 0) FadeOutToast();
        if ((change & ProgressedMissionsChange.ObjectiveList) != 0) RenderObjectiveList();
    }

    private void MountToast()
    {
        root = document.rootVisualElement;
        // Clearing the root means a second mount rebuilds everything from scratch instead of
        // stacking duplicates.
        root.Clear();
        if (themeStyleSheet != null && !root.styleSheets.Contains(themeStyleSheet))
            root.styleSheets.Add(themeStyleSheet);
        PlatformStyles.Add(root);
        root.AddToClassList("root");
        root.AddToClassList("topbar-root");
        root.AddToClassList("gp-root");
        // While only the toast shows, taps pass through the root to the game. OpenSheet and
        // HideObjectiveList toggle this setting.
        root.pickingMode = PickingMode.Ignore;

        // The toast. This code only sets the dynamic parts.
        toast = NewUI.UITK.E("home-toast ur-skin");
        toast.style.display = DisplayStyle.None;
        root.Add(toast);
        // The grip is created once. RenderToast adds it back after every toast.Clear.
        grip = NewUI.DragHandleManipulator.CreateHandle("ht-grip");
        // Each drag step reapplies the translate so the drag offset and animY stay combined.
        drag = new NewUI.DragHandleManipulator(toast, "mission-toast", (_) => ApplyTranslate());

        grip.AddManipulator(drag);
        // A root resize, such as a rotation, always re-places the toast. A toast resize re-places
        // it only while it is shown, because the fight-result placement centers on the toast's own
        // height.
        root.RegisterCallback<GeometryChangedEvent>((_) => PlaceToast());
        toast.RegisterCallback<GeometryChangedEvent>((_) => { if (presenter.Showing) PlaceToast(); });

        // The objective list sheet.
        scrim = NewUI.UITK.E("scrim");
        NewUI.UITK.OnClick(scrim, HideObjectiveList);
        root.Add(scrim);

        sheet = NewUI.UITK.E("sheet gp-sheet msg-sheet");
        sheet.Add(NewUI.UITK.E("grab"));
        // The sheet's head: the title, a flex spacer and the close button.
        VisualElement head = NewUI.UITK.E("sh-head");
        VisualElement left = NewUI.UITK.E();
        left.style.flexGrow = 1;
        // Kept as a field because the contract sheet overwrites this text and RenderObjectiveList
        // restores it.
        listTitle = NewUI.UITK.L("h3", T._("Objectives"));
        left.Add(listTitle);
        head.Add(left);
        head.Add(NewUI.UITK.CloseBtn(HideObjectiveList));
        sheet.Add(head);
        scroll = NewUI.UITK.SheetScroll();
        // This grows the scroll into the space the sheet has left below its head.
        scroll.style.flexGrow = 1; // the sheet is flex-column, so the area fills the sheet left below the head
        scroll.style.minHeight = 0; // a bare scroll view has no shrink floor of itself
        listBody = NewUI.UITK.E();
        scroll.Add(listBody);
        sheet.Add(scroll);
        NewUI.UITK.EnableSheetSwipe(scroll, sheet, HideObjectiveList); // overdrag pulls the sheet, a fling closes it
        root.Add(sheet);
        // Set last, so the public methods stay no-ops until every element exists.
        built = true;
    }

    // On the fight result the toast sits left of the result's mode logo, centered on it when its height is known.
    private void PlaceToastBesideModeLogo(float safeTop, float safeRight)
    {
        // Falls back to the composition's fixed offsets when there is no combat HUD, no logo rect
        // or no panel yet.
        if (NewUI.CombatHUDUITKView.Instance != null
            && NewUI.CombatHUDUITKView.Instance.TryGetResultModeLogoScreenRect(out Rect r)
            && root.panel != null)
        {
            float w = root.worldBound.width;
            if (w > 1f && Screen.width > 0)
            {
                // s converts screen pixels to panel units. Example: panel width 1080 and
                // Screen.width 2160 give s 0.5. A logo at yMin 200, center.y 260 and xMin 1600
                // with a toast height of 60 gives top 130 - 30 = 100, and right = 1080 - 800 +
                // gap.
                float s = w / Screen.width;
                float toastHeight = toast.resolvedStyle.height;
                // An unresolved height (0 or NaN) fails this test, so the toast aligns to the
                // logo's top edge instead.
                float top = toastHeight > 1f
                    ? r.center.y * s - toastHeight * 0.5f
                    : r.yMin * s;
                // Keeps the toast at least 4 units below the safe-area top.
                toast.style.top = Mathf.Max(safeTop + 4f, top);
                toast.style.right = w - r.xMin * s + composition.ResultToastLogoGap;
                return;
            }
        }

        toast.style.top = safeTop + composition.ResultToastTop;
        toast.style.right = safeRight + composition.ResultToastRight;
    }

    // ------------------------------------------------------------------ toast

    /// <summary>Re-anchors the toast after the presenter's placement changes while it is on screen.</summary>
    public void ReplaceToast()
    {
        if (!built || !presenter.Showing) return;
        PlaceToast();
    }

    /// <summary>
    /// The presenter's placement context that the toast was last placed for. It starts at -1, so
    /// the first shown frame re-places unless the context itself is -1.
    /// </summary>
    private int placedFor = -1;
    /// <summary>
    /// When nothing has changed, this per-frame check costs only a comparison.
    /// </summary>
    private void Update()
    {
        // Re-anchor the toast once when an on-screen toast's placement context changes.
        if (built && presenter != null && presenter.Showing && presenter.PlacementContext != placedFor)
            PlaceToast();
    }

    private void PlaceToast()
    {
        float top, bottom;
        NewUI.UITK.GetSafeArea(root, out top, out bottom);
        // Recorded first, so Update does not place the toast again for the same context.
        placedFor = presenter.PlacementContext;
        var p = presenter.Placement;
        bool rift = p == MissionToastPlacement.Rift;
        bool fightResult = p == MissionToastPlacement.FightResult;
        // The classes are toggled on every placement, so stale placement classes never combine.
        toast.EnableInClassList("land", presenter.Land);
        toast.EnableInClassList("rift", rift);
        toast.EnableInClassList("fight", p == MissionToastPlacement.Fight);
        toast.EnableInClassList("fight-result", fightResult);
        // Each branch nulls the insets it does not use. Otherwise a previous placement's top or
        // right would still pin the toast.
        if (rift)
        {
            NewUI.UITK.GetSafeAreaSides(root, out float left, out float _);
            toast.style.top = toast.style.right = StyleKeyword.Null;
            // Rift placement puts the toast at the bottom-left corner, 10 above the bottom inset
            // and 12 from the left inset.
            toast.style.bottom = bottom + 10f;
            toast.style.left = left + 12f;
        }
        else if (fightResult)
        {
            NewUI.UITK.GetSafeAreaSides(root, out _, out float rightSafe);
            toast.style.left = toast.style.bottom = StyleKeyword.Null;
            PlaceToastBesideModeLogo(top, rightSafe);
        }
        else if (p == MissionToastPlacement.Fight)
        {
            // With no inline left, right or top, the horizontal position is left to the placement
            // classes.
            toast.style.left = toast.style.right = StyleKeyword.Null;
            toast.style.top = StyleKeyword.Null;
            toast.style.bottom = bottom + 12f;
        }
        else
        {
            toast.style.left = toast.style.right = toast.style.bottom = StyleKeyword.Null;
            // The default placement sits below the top inset. For example, a 20 inset gives 54 +
            // 20 + 8 = 82.
            toast.style.top = 54f + top + 8f;
        }
    }

    /// <summary>Presents a mission that just started progressing.</summary>
    public void ShowProgressedMission(PlayerMission m)
    {
        // A null mission or an unbuilt view is ignored. Painting happens only later, through
        // OnPresenterChanged.
        if (!built || m == null) return;
        composition.MissionShown(m);
        presenter.Show(m);
    }

    /// <summary>
    /// Rebuilds the toast's content from scratch for every mission shown.
    /// </summary>
    private void RenderToast(PlayerMission m)
    {
        autoHide?.Pause();
        PlaceToast();
        toast.Clear();
        // Clear removed the grip, so it is added back first to stay the leading child.
        toast.Add(grip);
        if (m.Mission != null)
        {
            // The icon is loaded by IconName under Missions in Resources. If no sprite is found,
            // the toast simply has no icon.
            var mSprite = Resources.Load<Sprite>("Missions/" + m.Mission.IconName);
            if (mSprite != null)
            {
                var ic = NewUI.UITK.E("mi");
                var glyph = NewUI.UITK.E("mi-glyph");
                glyph.style.backgroundImage = new StyleBackground(mSprite);
                ic.Add(glyph);
                toast.Add(ic);
            }
        }
        VisualElement mc = NewUI.UITK.E();
        mc.style.flexGrow = 1;
        mc.Add(NewUI.UITK.L("ht-text", m.Mission != null ? m.Mission.Name : ""));
        if (m.Mission != null && !string.IsNullOrEmpty(m.Mission.Description))
            mc.Add(NewUI.UITK.TextOrRich("mobj", m.Mission.Description));
        // The toast shows either a progress bar with text or the completed label, never both.
        if (ProgressedMissionsPresenter.ShowsProgress(m))
        {
            var prog = NewUI.UITK.E("mprog-row");
            prog.Add(NewUI.UITK.Bar(ProgressedMissionsPresenter.Ratio(m)));
            prog.Add(NewUI.UITK.L("mprog", ProgressedMissionsPresenter.ProgressText(m, true)));
            mc.Add(prog);
        }
        else mc.Add(NewUI.UITK.L("mdsc", T._(ProgressedMissionsPresenter.CompletedKey)));
        toast.Add(mc);
        var doneAction = presenter.DoneAction(m);
        // The reward button goes into the toast rather than into mc, so tapping it shows rewards
        // instead of hitting mc's dismiss handler.
        if (doneAction == MissionDoneAction.KateBox) mc.Add(NewUI.UITK.L("kc-mrow-lbl", T._(ProgressedMissionsPresenter.KateBoxKey)));
        else if (doneAction == MissionDoneAction.EventClaim)
        {
            var rb = NewUI.UITK.E("btn sm primary ht-ok");
            rb.Add(NewUI.UITK.L("fa", "\uF06B"));
            NewUI.UITK.OnClick(rb, presenter.ShowRewards);
            toast.Add(rb);
        }
        // Tapping the text column dismisses through the presenter, and the presenter answers with
        // a Dismissed change.
        NewUI.UITK.OnClick(mc, presenter.Dismiss);
        // Show from the next frame so the opacity transitions.
        toast.style.display = DisplayStyle.Flex;
        // The toast starts invisible and 12 units up. 16 ms later it moves to full opacity and
        // zero offset, so the style transitions animate the entrance.
        toast.style.opacity = 0;
        SetAnimY(-12);
        NewUI.UITK.Once(toast, () => { toast.style.opacity = 1; SetAnimY(0); }, 16);

        // Only missions the presenter marks as auto-hiding get the 5000 ms dismiss. The handle is
        // kept so a later render or fade can pause it.
        if (ProgressedMissionsPresenter.AutoHides(m))
            autoHide = NewUI.UITK.Once(toast, presenter.Dismiss, 5000);
    }

    /// <summary>
    /// Reverses the entrance: it fades and lifts by 12, hides after 240 ms and only then tells the
    /// presenter the fade is finished.
    /// </summary>
    private void FadeOutToast()
    {
        autoHide?.Pause();
        toast.style.opacity = 0;
        SetAnimY(-12);
        NewUI.UITK.Once(toast, () => { toast.style.display = DisplayStyle.None; presenter.Faded(); }, 240);
    }

    // ------------------------------------------------------------------ list

    /// <summary>Opens the objective list sheet, built from the presenter's snapshot.</summary>
    public void ShowObjectiveList() { if (!built) return; presenter.OpenList(); }

    private void RenderObjectiveList()
    {
        listBody.Clear();
        // The title is restored because ShowContractTasks may have replaced it while sharing the
        // sheet.
        listTitle.text = T._("Objectives");
        var objectives = presenter.Objectives;
        // A null list (no progress manager) and an empty list both show the same note.
        if (objectives == null || objectives.Count == 0)
        {
            listBody.Add(NewUI.UITK.L("empty-note muted", T._(ProgressedMissionsPresenter.NoMissionKey)));
        }
        else
        {
            foreach (PlayerMission pM in objectives) listBody.Add(ObjectiveRow(pM));
        }
        OpenSheet();
    }

    // One objective: the glyph square and the title over the text.
    private VisualElement ObjectiveRow(PlayerMission pM)
    {
        // A done row gets the done class here and a trailing check label further down.
        var row = NewUI.UITK.E(pM.IsDone ? "mrow done" : "mrow");
        var ic = NewUI.UITK.E("mi");
        // A row without a Mission keeps an empty icon square, a blank name and no description.
        var icon = pM.Mission != null ? Resources.Load<Sprite>("Missions/" + pM.Mission.IconName) : null;
        if (icon != null)
        {
            var glyph = NewUI.UITK.E("mi-glyph");
            glyph.style.backgroundImage = new StyleBackground(icon);
            ic.Add(glyph);
        }
        row.Add(ic);
        VisualElement mc = NewUI.UITK.E();
        mc.style.flexGrow = 1;
        mc.Add(NewUI.UITK.L("mn", pM.Mission != null ? pM.Mission.Name : ""));
        if (pM.Mission != null)
            mc.Add(NewUI.UITK.RichText("mdsc", pM.Mission.Description));
        if (ProgressedMissionsPresenter.ShowsProgress(pM))
        {
            var prog = NewUI.UITK.E("mprog-row");
            prog.Add(NewUI.UITK.Bar(ProgressedMissionsPresenter.Ratio(pM)));
            prog.Add(NewUI.UITK.L("mprog", ProgressedMissionsPresenter.ProgressText(pM, false)));
            mc.Add(prog);
        }
        row.Add(mc);
        if (pM.IsDone) row.Add(NewUI.UITK.L("chk", "\uF058")); // TextCore renders U+F058 as the check mark it means
        // Tapping any row asks the presenter to open that mission's prizes.
        NewUI.UITK.OnClick(row, () => presenter.OpenPrizes(pM));
        return row;
    }

    /// <summary>
    /// Shared by both sheets. Callers fill listBody before calling, and the sheet then slides in
    /// scrolled to the top.
    /// </summary>
    private void OpenSheet()
    {
        NewUI.UITK.CancelClose(sheet);
        root.pickingMode = PickingMode.Position; // the root takes hits while the sheet is open
        scrim?.AddToClassList("on");
        sheet.AddToClassList("on");
        NewUI.UITK.SheetIn(sheet);
        scroll.scrollOffset = Vector2.zero; // reopen at the top
    }

    /// <summary>
    /// Called by the scrim, the close button, the swipe-down fling and a finished contract claim.
    /// After 240 ms it removes the on classes and restores click-through.
    /// </summary>
    public void HideObjectiveList()
    {
        if (!built) return;
        NewUI.UITK.CloseSheet(scrim, sheet,
            () =>
            {
                scrim?.RemoveFromClassList("on");
                sheet.RemoveFromClassList("on");
                root.pickingMode = PickingMode.Ignore; // hits pass through the root again
            }, 240);
    }

    // ------------------------------------------------------------------ contract

    /// <summary>
    /// The Kate contract sheet: Kate's speech bubble, the task rows with their progress, the box with its
    /// claim and the next contract's countdown, and the loyalty stamp card.
    /// </summary>
    public void ShowContractTasks(Contract c)
    {
        // Nothing opens without a contract and its task list.
        if (!built || c == null || c.Tasks == null) return;
        listTitle.text = T._("Kate's contract");
        listBody.Clear();
        var page = NewUI.UITK.E("dc");
        var head = NewUI.UITK.E("dc-head");
        var kate = NewUI.UITK.E("dc-kate");
        kate.style.backgroundImage = new StyleBackground(Resources.Load<Texture2D>("UITK/Hub/kate"));
        head.Add(kate);
        var bubble = NewUI.UITK.E("dc-bubble"); // small bubble to Kate's right with a corner tail
        bubble.Add(NewUI.UITK.L("dc-bubble-t", c.IsWelcome ? T._("Welcome to Clint City! Three easy things, and the box is yours.")
                                                   : T._("Three small jobs for me, and the box is yours.")));
        // Corner speech tail: black triangle pointing left to Kate
        var tail = NewUI.UITK.E("dc-bubble-tail");
        // The tail is painted as a black triangle from the top-right corner, to the left edge's
        // middle, to the bottom-right corner.
        tail.generateVisualContent += ctx =>
        {
            var p = ctx.painter2D;
            var r = tail.contentRect;
            p.fillColor = Color.black;
            p.BeginPath();
            p.MoveTo(new Vector2(r.xMax, r.yMin));
            p.LineTo(new Vector2(r.xMin, r.center.y));
            p.LineTo(new Vector2(r.xMax, r.yMax));
            p.ClosePath();
            p.Fill();
        };
        bubble.Add(tail);
        head.Add(bubble);
        page.Add(head);

        // Counts the unfinished tasks for the box text below.
        int left = 0;
        foreach (ContractTask t in c.Tasks)
        {
            if (!t.IsDone) left++;
            var row = NewUI.UITK.E("dc-task" + (t.IsDone ? " is-done" : ""));
            // Only the three known slot values get a badge, with class "is-" plus the slot. Any
            // other value shows no badge.
            string slot = t.Slot == "quick" ? T._("Quick") : t.Slot == "mode" ? T._("Your game")
                        : t.Slot == "discovery" ? T._("Discovery") : null;
            if (slot != null) row.Add(NewUI.UITK.L("dc-slot is-" + t.Slot, slot.ToUpperInvariant()));
            var line = NewUI.UITK.E("dc-task-line");
            line.Add(NewUI.UITK.L("dc-task-name", t.Name));
            // Shows the raw counts, for example "2 / 3".
            line.Add(NewUI.UITK.L("dc-count", t.Progress + " / " + t.Goal));
            row.Add(line);
            if (!string.IsNullOrEmpty(t.Description))
                row.Add(NewUI.UITK.RichText("dc-task-desc", t.Description));
            var bar = NewUI.UITK.E("dc-bar");
            var fill = NewUI.UITK.E("dc-bar-fill");
            // Progress 2 of goal 3 gives 66.7%, and progress 5 of goal 3 clamps to 100%. A zero
            // goal avoids dividing and shows 100% only when the task is done.
            fill.style.width = Length.Percent(t.Goal > 0
                ? Mathf.Clamp01((float)t.Progress / t.Goal) * 100f
                : (t.IsDone ? 100f : 0f));
            bar.Add(fill);
            row.Add(bar);
            page.Add(row);
        }
        var boxRow = NewUI.UITK.E("dc-box-row");
        // An opened box wins over an openable one, and anything else is locked. The icon below and
        // the state text follow the same order.
        var boxIcon = NewUI.UITK.E("kc-box dc-box " + (c.BoxOpened ? "opened" : c.BoxCanOpen ? "ready" : "locked"));
        boxIcon.Add(NewUI.UITK.L("fas kc-box-ic", c.BoxOpened ? "\uF49E" : c.BoxCanOpen ? "\uF06B" : "\uF023")); // the card's box: open / closed lock
        boxRow.Add(boxIcon);
        var boxText = NewUI.UITK.E("dc-box-text");
        // The text is translated first and %d is replaced afterwards. So 2 left reads "2 tasks
        // left", and 1 uses the singular sentence.
        boxText.Add(NewUI.UITK.L("dc-box-state",
            c.BoxOpened ? T._("Box opened. Kate comes back tomorrow with a new contract.")
            : c.BoxCanOpen ? T._("Contract done! The box is yours.")
            : left == 1 ? T._("One task left to open the box.")
                        : T._("%d tasks left to open the box.").Replace("%d", left.ToString())));
        var timer = NewUI.UITK.E("dc-timer");
        timer.Add(NewUI.UITK.L("dc-timer-t", T._("New contract in")));
        // ServerNow minus the local timestamp is the server clock's lead. Subtracting it moves the
        // server-time deadline onto the local clock, so 10000 - (9000 - 8990) gives 9990.
        timer.Add(NewUI.UITK.CountdownCases(c.NextContractAt - (c.ServerNow - AcuteUtils.Timestamp),maximumComponentCount:2));
        boxText.Add(timer);
        boxText.Add(NewUI.UITK.L("dc-help", T._("The rewards of your three tasks wait in the box. A full box you leave closed is delivered at midnight.")));
        // Declared before the button so the click lambda can disable it.
        Label cta = null;

        if (c.BoxCanOpen && !c.BoxOpened)
        {
            cta = NewUI.UITK.Btn("gbtn komik dc-open", T._("Open the box"),
                () =>
                {
                    // Disabled at once, so repeated taps send only one claim. The sheet closes
                    // when the claim callback arrives.
                    cta.SetEnabled(false);
                    ContractHandler.Claim((ContractClaim a) => HideObjectiveList());
                });
            NewUI.UITK.ApplyGoldRelief(cta);
            boxText.Add(cta);
        }

        boxRow.Add(boxText);
        page.Add(boxRow);

        // With a card size of 0 or less, no stamp card is shown.
        if (c.CardSize > 0) // the loyalty stamp card
        {
            page.Add(NewUI.UITK.L("dc-card-title", T._("My loyalty card")));
            var card = NewUI.UITK.E("dc-stamps");
            for (int i = 0; i < c.CardSize; i++)
            {
                // Slots below CardStamps are stamped, and the last slot is the big one. Size 7
                // with 3 stamps marks slots 1 to 3 as on and slot 7 as big.
                bool on = i < c.CardStamps;
                bool big = i == c.CardSize - 1;
                var stamp = NewUI.UITK.E("dc-stamp" + (on ? " is-on" : "") + (big ? " is-big" : ""));
                stamp.Add(NewUI.UITK.L("dc-stamp-n komik", (i + 1).ToString()));
                if (!on) // empty slots wear a dashed outline: sixteen 22.5 degree segments around a thin ring
                {
                    // An empty big slot uses its own dash color. Other empty slots use StampDash.
                    Color dash = big ? (Color)new Color32(255, 196, 0, 255) : StampDash;
                    stamp.generateVisualContent += ctx =>
                    {
                        var p = ctx.painter2D;
                        var r = stamp.contentRect;
                        p.strokeColor = dash;
                        p.lineWidth = 2;
                        p.lineCap = LineCap.Round; // CSS dash goes round, not square
                        // The radius is one unit inside half the smaller side, so the 2-wide
                        // stroke stays within the content. A 40 by 44 rect gives 19.
                        float radius = Mathf.Min(r.width, r.height) / 2 - 1;
                        for (int k = 0; k < 16; k++)
                        {
                            float a0 = k * 22.5f;
                            p.BeginPath();
                            p.Arc(r.center, radius, a0, a0 + 12); // each dash spans 12 of its 22.5 degrees
                            p.Stroke();
                        }
                    };
                }
                card.Add(stamp);
            }
            page.Add(card);
            // The help text follows a priority: a used joker first, then the welcome card, then
            // the regular rule.
            page.Add(NewUI.UITK.L("dc-help", c.CardJokerUsed ? T._("Joker used: the next missed day starts a new card.")
                    : c.IsWelcome ? T._("One box a day for your first week, the 7th is bigger.")
                                  : T._("The 7th box is the big chest. One missed day spends the joker.")));
        }
        listBody.Add(page);
        OpenSheet();
    }

    public ProgressedMissionsUITKView()
    {
    }

    // Dash color of an empty loyalty stamp.
    private static readonly Color StampDash = new Color32(85, 85, 85, 255);
    /// <summary>
    /// Title label shared by the objective list and the contract sheet.
    /// </summary>
    private Label listTitle;

    /// <summary>
    /// Adapter that answers the presenter's questions from scene and manager singletons. An absent
    /// instance reads as false or null.
    /// </summary>
    private class Data : IProgressedMissionsData
    {
        public bool InFight => BattleScene.Instance != null;
        public bool InRift => RiftScene.Instance != null;
        public bool OnFightResult =>
            CombatHUDUITKView.Instance != null && CombatHUDUITKView.Instance.IsResultShown;
        /// <summary>
        /// Only a strictly wider screen counts as landscape, so a square screen reads as portrait.
        /// </summary>
        public bool Landscape => Screen.width > Screen.height;
        public bool IsTask(int missionId) => ContractHandler.IsTask(missionId);
        /// <summary>
        /// Returns null while no progress manager exists. RenderObjectiveList then shows the empty
        /// note.
        /// </summary>
        public List<PlayerMission> Objectives => MissionsProgressMng.Instance != null
            ? MissionsProgressMng.Instance.Objectives : null;
        public void ShowNextProgressedMission()
        {
            if (MissionsProgressMng.Instance != null)
                MissionsProgressMng.Instance.ShowNextProgressedMission();
        }
    }

    /// <summary>
    /// Routes the presenter's navigation requests to the reward views.
    /// </summary>
    private class Navigation : IProgressedMissionsNav
    {
        public void ShowRewards(PlayerMission m) => LightRewardsView.Instance.ShowRewards(m.MissionPrizes);
        /// <summary>
        /// Without a Mission, the preview receives an empty name and a null description.
        /// </summary>
        public void ShowPrizes(PlayerMission m) => RewardsPreview.ShowServerLines(m.Mission != null ? m.Mission.Name : "",
            m.Mission != null ? m.Mission.Description : null, m.PrizesDescription, null, null);
    }
}
