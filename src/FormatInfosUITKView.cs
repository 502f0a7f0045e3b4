/*
 * Builds a bottom sheet into a UIDocument once that document has a root, then refills and opens it
 * each time the presenter reports a change. Awake creates the presenter, subscribes to its Changed
 * event and picks a composition for the current platform. Start waits for the root and then calls
 * the composition's Mount. The composition, given this view as host, can reach MountSheet only
 * through the explicit interface member. Show only passes the format on to the presenter, and the
 * redraw happens in OnPresenterChanged; Hide starts the close, and FinishClose resets the classes
 * and picking.
 */
using System.Collections;
using UR.Game.Screens;
using UR.Game.Screens.FormatInfos;
using NewUI;
using UnityEngine;
using UnityEngine.UIElements;

// ============================================================================
// FormatInfosUITKView — MVP view for the format info sheet.
//
// Builds a bottom sheet with a criteria list into its UIDocument and fills it
// from the FormatInfosPresenter.
// ============================================================================
public class FormatInfosUITKView : MonoBehaviour, IFormatInfosUITKViewCompositionHost
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake overwrites any earlier one.
    /// </summary>
    public static FormatInfosUITKView Instance;

    [Header("UI Toolkit")]
    [SerializeField] private UIDocument document;
    [SerializeField] private StyleSheet themeStyleSheet;

    private VisualElement root, scrim, sheet, body;
    private ScrollView scroll;
    private Label titleLbl;
    /// <summary>
    /// Set at the end of MountSheet; Show and Hide return early until then, so they never touch
    /// elements that are still null.
    /// </summary>
    private bool built;

    private FormatInfosPresenter presenter;
    private IFormatInfosUITKViewComposition composition;

    public FormatInfosPresenter Presenter => presenter;

    /// <summary>
    /// The explicit implementation keeps MountSheet private on the class while still letting the
    /// host interface reach it.
    /// </summary>
    void IFormatInfosUITKViewCompositionHost.MountSheet() => MountSheet();

    private void Awake()
    {
        Instance = this;
        presenter = new FormatInfosPresenter();
        // OnPresenterChanged is the only place the sheet is filled and opened, so the view must be
        // subscribed before any Show.
        presenter.Changed += OnPresenterChanged;
        composition = CreateComposition(UiPlatforms.Current());
    }

    private void OnDestroy()
    {
        presenter?.Dispose();
    }

    private IFormatInfosUITKViewComposition CreateComposition(UiPlatform p)
        => UiCompositions.Create<IFormatInfosUITKViewCompositionHost, IFormatInfosUITKViewComposition>(p, this);

    private IEnumerator Start()
    {
        // Polls once per frame until the UIDocument is assigned and has a root, so Mount never
        // sees a null root.
        while (document == null || document.rootVisualElement == null)
            yield return null;

        composition.Mount();
    }

    private void MountSheet()
    {
        root = document.rootVisualElement;
        // Clearing first means a second mount rebuilds the sheet instead of stacking another one
        // on top.
        root.Clear();

        // The Contains check stops a repeated mount from adding the theme sheet twice.
        if (themeStyleSheet != null && !root.styleSheets.Contains(themeStyleSheet))
            root.styleSheets.Add(themeStyleSheet);

        UR.Bootstrap.PlatformStyles.Add(root);

        root.AddToClassList("root");
        root.AddToClassList("topbar-root");
        root.AddToClassList("gp-root");
        // Ignore lets clicks pass through the empty root while the sheet is closed; Open switches
        // it to Position and FinishClose switches it back.
        root.pickingMode = PickingMode.Ignore;

        scrim = UITK.E("scrim");
        UITK.OnClick(scrim, Hide);
        root.Add(scrim);

        sheet = UITK.E("sheet gp-sheet msg-sheet");
        sheet.Add(UITK.E("grab"));

        var head = UITK.E("sh-head");
        var titleCol = UITK.E();
        titleCol.style.flexGrow = 1;
        titleLbl = UITK.L("h3", "");
        titleCol.Add(titleLbl);
        head.Add(titleCol);
        head.Add(UITK.CloseBtn(Hide));
        sheet.Add(head);

        scroll = UITK.SheetScroll();
        scroll.style.flexGrow = 1;
        // A zero minimum height lets the scroll view shrink inside the sheet, so long lists scroll
        // instead of stretching the sheet.
        scroll.style.minHeight = 0;
        body = UITK.E();
        scroll.Add(body);
        sheet.Add(scroll);

        UITK.EnableSheetSwipe(scroll, sheet, Hide);

        root.Add(sheet);
        built = true;
    }

    /// <summary>Opens the sheet for a format.</summary>
    public void Show(DeckFormat df)
    {
        if (!built)
            return;

        presenter.Show(df);
    }

    private void OnPresenterChanged(FormatInfosChange change)
    {
        titleLbl.text = presenter.Title;
        body.Clear();

        if (presenter.Criteria.Count == 0)
            body.Add(UITK.L("empty-note muted", T._("No criteria for this format.")));
        else
        {
            foreach (var c in presenter.Criteria)
            {
                // A criterion counts as met when Error is false, which gives its row the "done"
                // class and the check icon instead of the cross.
                var ok = !c.Error;
                var row = UITK.E(ok ? "rift-obj done" : "rift-obj");
                row.Add(UITK.L("rift-obj-ic", ok ? "\uF058" : "\uF00D"));   // check-circle / times
                // The text column built here goes into the row, and body below is the sheet's list.
                var textCol = UITK.E();
                textCol.style.flexGrow = 1;
                textCol.Add(UITK.RichText("dp", c.Description));
                row.Add(textCol);
                body.Add(row);
            }
        }

        // Every change reopens the sheet, so a change that doesn't come from Show also brings the
        // sheet up.
        Open();
    }

    private void Open()
    {
        UITK.CancelClose(sheet);
        root.pickingMode = PickingMode.Position;
        scrim.AddToClassList("on");
        sheet.AddToClassList("on");
        UITK.SheetIn(sheet);
        // Each open starts the list back at the top.
        scroll.scrollOffset = Vector2.zero;
    }

    public void Hide()
    {
        if (!built) return;
        // Hide leaves the classes and picking mode alone; FinishClose, passed as the callback,
        // resets them.
        UITK.CloseSheet(scrim, sheet, FinishClose);
    }

    private void FinishClose()
    {
        scrim.RemoveFromClassList("on");
        sheet.RemoveFromClassList("on");
        root.pickingMode = PickingMode.Ignore;
    }
}
