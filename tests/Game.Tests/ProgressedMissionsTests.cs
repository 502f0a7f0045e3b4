/*
 * The mission toast and the two sheets of ProgressedMissionsUITKView, logged in against the server
 * stand-in: missions progressed on the server reach the toast through MissionsProgressMng, and each
 * of them is checked in the text dump of the open documents.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Drives the missions view through a logged-in session against the test server and checks what it
/// renders by searching the text dump of the open documents. The constructor logs in, builds the
/// view beside its UIDocument and steps the engine so the document is ready before any test runs.
/// The static helpers wrap dump searches, polling and synthetic clicks. Each test then either
/// progresses missions on the server or calls a view method, and polls the dump until the expected
/// labels appear.
/// </summary>
public class ProgressedMissionsTests : ServerTest
{
    readonly ProgressedMissionsUITKView view;

    public ProgressedMissionsTests()
    {
        Login();
        view = SceneView<ProgressedMissionsUITKView>(60f);
        // Two engine steps let the new components start, so the root element and the toast exist
        // before a test queries them.
        EngineHost.Run(2);
    }

    // A scene object beside its UI document, with the document reference its scene sets.
    internal static T SceneView<T>(float sortingOrder) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        UIDocument document = go.AddComponent<UIDocument>();
        document.sortingOrder = sortingOrder;
        T v = go.AddComponent<T>();
        // The private instance field named document must exist on T; otherwise GetField returns
        // null and SetValue throws a NullReferenceException.
        typeof(T).GetField("document", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(v, document);
        return v;
    }

    internal static string Dump() => UIDump.DumpOpenDocuments();

    /// <summary>
    /// The dump writes label texts inside double quotes, so quoting the argument matches a whole
    /// label text rather than a fragment of a longer one.
    /// </summary>
    internal static bool Shows(string text) => Dump().Contains("\"" + text + "\"");

    /// <summary>
    /// RunUntil is given a limit of 3000; on a timeout the failing assertion carries the full dump
    /// as its message.
    /// </summary>
    internal static void Until(Func<bool> done) => Assert.True(EngineHost.RunUntil(done, 3000), Dump());

    /// <summary>
    /// Searches every UIDocument in the scene, not only this view's, and returns the first label
    /// whose text equals the argument exactly, or null when none does.
    /// </summary>
    internal static Label Find(string text) =>
        UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None)
            .SelectMany(d => d.rootVisualElement.Query<Label>().ToList()).FirstOrDefault(l => l.text == text);

    internal static void Click(VisualElement ve)
    {
        // Asserting first makes a missing element fail as a null assertion instead of a
        // NullReferenceException inside SendEvent.
        Assert.NotNull(ve);
        // The event is taken from the pool and returned by the using block; its target is the
        // element itself, so handlers registered on that element receive the click.
        using (var e = ClickEvent.GetPooled()) { e.target = ve; ve.SendEvent(e); }
    }

    /// <summary>
    /// Only the subtree of the first element with class home-toast is dumped, so these checks
    /// ignore the sheets.
    /// </summary>
    string Toast() => UIDump.Dump(GetDocument().rootVisualElement.Q(className: "home-toast"));

    UIDocument GetDocument() => view.GetComponent<UIDocument>();

    [Fact]
    public void ProgressedMissionsToastOneAfterTheOtherWithTheirDoneActions()
    {
        Spawn<MissionsProgressMng>();
        Server.ProgressMission(111, 1);
        Server.ProgressMission(101, 2);
        Server.ProgressMission(171, 1);
        // The partial-progress toast comes first; its text is the count and the percentage, for
        // example 6 of 20 gives 0.3, shown as 30%, plus a .fill bar.
        Until(() => Toast().Contains("\"Weekly grinder\""));
        Assert.Contains("\"6 / 20 · 30%\"", Toast());
        Assert.Contains(".fill", Toast());

        // It goes by itself after five seconds; the completed mission with prizes follows and stays.
        Until(() => Toast().Contains("\"Daily brawler\""));
        Assert.Contains("\"Mission completed\"", Toast());
        // Even 300 steps after it appears, the completed-mission toast is still showing, unlike
        // the first toast, which went by itself.
        EngineHost.Run(300);
        Assert.True(view.IsShowing);
        Click(GetDocument().rootVisualElement.Q(className: "ht-ok"));
        Until(() => Dump().Contains(".light-rewards"));

        // Tapped away, it fades and the contract task shows Kate's box.
        Click(Find("Daily brawler").parent);
        Until(() => Toast().Contains("\"Quick task\""));
        Assert.Contains("\"Reward in Kate's box\"", Toast());
        Assert.DoesNotContain(".ht-ok", Toast());
    }

    [Fact]
    public void ToastIsPlacedForTheSceneAndReplacedWhenTheSceneChanges()
    {
        // Numbers are boxed longs in the nested dictionaries that Data wraps: the mission's id and
        // target quantity, then the player's progress of 1.
        var mission = new PlayerMission(new Data(new System.Collections.Generic.Dictionary<string, object>
            { ["mission"] = new System.Collections.Generic.Dictionary<string, object> { ["id"] = 1L, ["name"] = "Brawl", ["quantity"] = 3L }, ["quantity"] = 1L }));
        // Holding one IStyle lets every later assertion read the inline values the view writes to
        // this same toast element.
        IStyle toast = GetDocument().rootVisualElement.Q(className: "home-toast").style;
        view.ShowProgressedMission(mission);
        // With no scene object present the toast is anchored by top, and bottom stays unset
        // (StyleKeyword.Null).
        Assert.True(toast.top.value.value > 0 && toast.bottom.keyword == StyleKeyword.Null);

        RiftScene rift = Spawn<RiftScene>();
        EngineHost.Step();
        // One step after a RiftScene appears, top is unset and the toast sits at least 12 from the
        // left and 10 from the bottom.
        Assert.Equal(StyleKeyword.Null, toast.top.keyword);
        Assert.True(toast.left.value.value >= 12f && toast.bottom.value.value >= 10f);

        UnityEngine.Object.Destroy(rift.gameObject);
        Spawn<BattleScene>();
        EngineHost.Run(2);
        // In the battle scene left is unset, bottom is at least 12, and an element with class
        // fight is present in the document.
        Assert.Equal(StyleKeyword.Null, toast.left.keyword);
        Assert.True(toast.bottom.value.value >= 12f && GetDocument().rootVisualElement.Q(className: "fight") != null);
    }

    [Fact]
    public void ObjectiveSheetListsTheUnfinishedMissionsOrTheNoMissionLine()
    {
        view.ShowObjectiveList();
        // Before MissionsProgressMng exists, the sheet shows the empty line and its root carries
        // the .msg-sheet .on classes.
        Until(() => Shows("No mission in progress right now."));
        Assert.Contains(".sheet .gp-sheet .msg-sheet .on", Dump());

        Spawn<MissionsProgressMng>();
        // The sheet is reopened only once Objectives has loaded, so that it lists the missions
        // instead of the empty line.
        Until(() => MissionsProgressMng.Instance.Objectives != null);
        view.ShowObjectiveList();
        Until(() => Shows("Daily brawler"));
        Assert.True(Shows("40 / 100") && Shows("Season marathon"));
        Assert.False(Shows("Legend") || Shows("Market visit"));   // locked behind Veteran; done
        // The click goes to the label's grandparent, the row element, and must open an element
        // with class rwp-sheet.
        Click(Find("Daily brawler").parent.parent);
        Until(() => Dump().Contains("rwp-sheet"));

        view.HideObjectiveList();
        EngineHost.Run(20);
        Assert.DoesNotContain(".msg-sheet .on", UIDump.Dump(GetDocument().rootVisualElement));
        // Besides losing its .on class, the hidden sheet leaves the root with PickingMode.Ignore,
        // so the root itself is not a pointer target.
        Assert.Equal(PickingMode.Ignore, GetDocument().rootVisualElement.pickingMode);
    }

    [Fact]
    public void ContractSheetListsTheTasksStampsAndCountdownAndOpensTheBox()
    {
        bool refreshed = false;
        ContractHandler.Refresh(() => refreshed = true);
        // Refresh answers through its callback, so the test waits for it before reading
        // ContractHandler.Last.
        Until(() => refreshed);
        view.ShowContractTasks(ContractHandler.Last);
        Until(() => Shows("Kate's contract"));
        string dump = Dump();
        Assert.Contains("\"QUICK\"", dump);
        Assert.Contains("\"Discovery task\"", dump);
        // Either text is accepted because the countdown can cross a minute boundary between the
        // server's contract time and the render.
        Assert.Matches("Label \\.countdown \"(14h|13h 59m)\"", dump);
        // Splitting on the marker and subtracting one counts its occurrences: three stamps are on
        // before the box is opened, and four after it.
        Assert.Equal(3, dump.Split(".dc-stamp .is-on").Length - 1);

        Click(Find("Open the box"));
        Until(() => ContractHandler.Last.BoxOpened && !Dump().Contains(".msg-sheet .on"));
        // The sheet closes when the box opens, so it is shown again from the updated Last to check
        // the opened state.
        view.ShowContractTasks(ContractHandler.Last);
        Until(() => Shows("Box opened. Kate comes back tomorrow with a new contract."));
        Assert.Equal(4, Dump().Split(".dc-stamp .is-on").Length - 1);
        Assert.False(Shows("Open the box"));
    }
}
