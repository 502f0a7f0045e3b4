/*
 * The missions screen as the program opens it, logged in against the server stand-in: each feature is
 * driven through MissionsView and its presenter, and checked in the text dump of the open documents.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Each test starts logged in, with the screen's static caches cleared. The helpers read the text
/// dump of every open document.
/// </summary>
public class MissionsTests : ServerTest
{
    public MissionsTests()
    {
        // As in a fresh program, the screen's static caches (level rewards, dare players) start empty.
        foreach (FieldInfo f in typeof(MissionsView).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (f.GetValue(null) is IDictionary cache) cache.Clear();
        Login();
    }

    static string Dump() => UIDump.DumpOpenDocuments();

    /// <summary>
    /// Matches a label's whole text, quoted as in the dump.
    /// </summary>
    static bool Shows(string text) => Dump().Contains("\"" + text + "\"");

    /// <summary>
    /// Waits up to 3000 steps and puts the current dump into the failure message.
    /// </summary>
    static void Until(Func<bool> done) => Assert.True(EngineHost.RunUntil(done, 3000), Dump());

    // The screen opened as its scene would, once its blocks have all come in.
    static MissionsView Open()
    {
        var view = View.Open<MissionsView>();
        // Ready once the dares and the contract box show and no season tier still shows its wait
        // placeholder.
        Until(() => Shows("Lena dared you") && Shows("Your box is ready") && !Dump().Contains("stier-wait"));
        return view;
    }

    /// <summary>
    /// Returns the first label in any document whose text matches exactly. With within set, only
    /// the first element of that class is searched. If there is none, an empty element stands in,
    /// so the result is null.
    /// </summary>
    static Label Find(string text, string within = null) =>
        UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None)
            .SelectMany(d => (within == null ? d.rootVisualElement : d.rootVisualElement.Q(className: within) ?? new VisualElement()).Query<Label>().ToList())
            .FirstOrDefault(l => l.text == text);

    static void Click(VisualElement ve)
    {
        Assert.NotNull(ve);
        // The click event is sent straight to the element, so a null element fails on the NotNull
        // check first.
        using (var e = ClickEvent.GetPooled()) { e.target = ve; ve.SendEvent(e); }
    }

    static void Click(string text, string within = null) => Click(Find(text, within));

    // The names of the mission rows of a list, in order.
    static string[] Rows(string section) => Find(section, "msn-sections").parent.parent.Query<Label>(className: "msn-name").ToList().Select(l => l.text).ToArray();

    static bool Active(string text, string within) => Find(text, within).parent.ClassListContains("act");

    [Fact]
    public void ScreenLoadsSkeletonThenSeasonTrackContractDaresAndSeasonalShort()
    {
        // The 40 ms server delay keeps the skeleton visible before the blocks arrive.
        Server.ResponseDelayMs = 40;
        View.Open<MissionsView>();
        Until(() => Dump().Contains(".skel"));
        Assert.False(Shows("Neon Nights"));

        Until(() => Shows("Lena dared you") && Shows("Your box is ready") && !Dump().Contains("stier-wait"));
        string dump = Dump();
        Assert.DoesNotContain(".skel", dump);
        Assert.Contains("Label .msn-title .komik \"Neon Nights\"", dump);
        // The countdown reads 20d, or 19d 23h once time has passed since the server's start.
        Assert.Matches("Label \\.countdown \"(19d 23h|20d)\"", dump);   // the season ends 20 days after the server's start
        Assert.Contains("\"Level 9 / 14\"", dump);
        Assert.Equal(14, dump.Split("VisualElement .stier ").Length - 1);
        // 14 tiers at level 9, and 7 of them are ready to claim.
        Assert.Equal(7, dump.Split(".stier .ready").Length - 1);
        Assert.Contains("Label .stier-name .komik \"VEX\"", dump);
        // The level-reward calls are capped at 3 at once.
        Assert.Equal(3, Server.MaxCallsInFlight("missions.levelReward"));
        Assert.Contains("\"Brom took your dare\"", dump);
        Assert.Contains("\"1 friend you can dare\"", dump);
        Assert.True(Active("Character of the day", "msn-tabs"));
        Assert.Equal(new[] { "Character of the day", "Quick learner" }, Rows("Season missions"));
    }

    // Seasons locked (player level 5), or permanent forced with the unfinished filter, one shot each.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpensOnClassicPermanentWhenSeasonsAreLockedOrForced(bool forced)
    {
        // Without forcing, level 5 locks the seasons, so the season section and Neon Nights are
        // absent.
        if (!forced) PlayerMng.Instance.Player.LevelNumber = 5;
        var view = View.Open<MissionsView>();
        view.ShouldForcePermanentFilter = forced;
        view.ShouldForceUnfinishedFilter = forced;
        Until(() => Shows("Lena dared you"));

        Assert.Equal(forced, Dump().Contains(".msn-sec-t .komik \"Season missions\""));
        Assert.Equal(forced, Shows("Neon Nights"));
        Assert.True(Active("Permanent", "msn-sections"));
        // The unfinished filter drops First steps when forced.
        Assert.Equal(forced ? new[] { "Veteran", "Legend" } : new[] { "First steps", "Veteran", "Legend" }, Rows("Classic missions"));
        Assert.Equal(forced, Active("In progress", "msn-tools"));
        Assert.Equal(!forced, Active("All", "msn-tools"));
    }

    [Fact]
    public void TabsSearchStatusAndSortRedrawTheLists()
    {
        Open();
        Click("Story of the week");
        Assert.True(Active("Story of the week", "msn-tabs"));
        Assert.Contains(".msn-story", Dump());
        // Only Midweek rush is listed, because the story steps sit in the story box.
        Assert.Equal(new[] { "Midweek rush" }, Rows("Season missions"));   // the story steps are in the story box

        Click("Weekly");
        Assert.Equal(new[] { "Collector", "Weekly grinder" }, Rows("Classic missions"));
        Assert.Contains(".msn-story", Dump());
        Assert.Equal(new[] { "Midweek rush" }, Rows("Season missions"));

        var search = UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None)
            .Select(d => d.rootVisualElement.Q<TextField>()).First(f => f != null);
        // The uppercase query still matches, so the search ignores case: Veteran by name and
        // Legend by its unlock hint.
        search.value = "VETERAN";          // the name, and the hint of the mission it unlocks
        Assert.Equal(new[] { "Veteran", "Legend" }, Rows("Search results"));
        Assert.Contains("Label .msn-cat \"Permanent\"", Dump());
        search.value = "tutorial";         // a description
        Assert.Equal(new[] { "First steps" }, Rows("Search results"));
        search.value = "";

        Click("Daily");
        Assert.Equal(new[] { "Daily brawler", "Market visit", "Quick task", "Mode task", "Discovery task" }, Rows("Classic missions"));
        Click("By progression");
        // By progression moves Daily brawler, the one not yet done, to the end.
        Assert.Equal(new[] { "Market visit", "Quick task", "Mode task", "Discovery task", "Daily brawler" }, Rows("Classic missions"));
        Assert.True(Find("By progression").ClassListContains("act"));
        Click("In progress");
        Assert.Equal(new[] { "Daily brawler" }, Rows("Classic missions"));
        Click("Completed");
        // Completed shows the four finished daily missions and marks its own tool as active.
        Assert.Equal(new[] { "Market visit", "Quick task", "Mode task", "Discovery task" }, Rows("Classic missions"));
        Assert.True(Active("Completed", "msn-tools"));
        Assert.False(Active("All", "msn-tools"));
    }

    [Fact]
    public void MissionTapsAlertALockedMissionAndPreviewPrizes()
    {
        Open();
        Click("Permanent");
        Click("Legend");
        // A locked mission only shows an alert that names the mission that unlocks it.
        Assert.True(Shows("This mission is locked"));
        Assert.True(Shows("Complete the mission Veteran to unlock this mission"));

        Click("Daily");
        Click("Daily brawler");
        Until(() => Dump().Contains("rwp-sheet"));
        Assert.Equal("Win 3 fights", Find("Win 3 fights", "rwp-sheet").text);
        Assert.True(Shows("200 Clintz"));
        Click("Quick task", "msn-sections");
        // Tapping another mission replaces the prize sheet's content.
        Until(() => Find("Quick task", "rwp-sheet") != null && Find("Reward in Kate's box", "rwp-sheet") != null);
        Assert.True(Shows("50 Clintz"));
    }

    [Fact]
    public void ClaimAllThenOneLevelShowsTheRewardsAndRedrawsTheTrack()
    {
        var view = Open();
        Server.ResponseDelayMs = 40;
        Click("3", "track");
        Until(() => Shows("Claim all (7)"));
        Assert.True(Shows("Unlocked: claim it now"));
        Click("Claim all (7)");
        // 9 tiers end up claimed after claiming 7, so 2 were already claimed. The claim takes two
        // claimAll batches, and the level-reward calls stay at 3 in flight.
        Until(() => Dump().Contains("rewards-sheet") && Dump().Split(".stier .claimed").Length - 1 == 9 && !Dump().Contains("stier-wait"));
        Assert.Equal(7, Dump().Split("VisualElement .rw-cell").Length - 1);
        Assert.DoesNotContain(".stier .ready", Dump());
        Assert.Equal(2, Server.ApiBatches.Count(b => b.Contains("missions.claimAll")));
        Assert.Equal(3, Server.MaxCallsInFlight("missions.levelReward"));
        Click("Collect");

        // Progressing mission 131 by 2 adds one level. The next claim takes the claimed count from
        // 9 to 10.
        Server.ProgressMission(131, 2);   // one more season level
        view.RefreshSeasonNotification();
        Until(() => Dump().Split(".stier .ready").Length - 1 == 1 && !Dump().Contains("stier-wait"));
        Click("10", "track");
        Until(() => Shows("Claim all (1)"));
        Click("Claim all (1)");
        Until(() => Dump().Contains("rewards-sheet") && Dump().Split(".stier .claimed").Length - 1 == 10);
        Assert.Equal("Nyla", Find("Nyla", "rewards-sheet").text);
    }

    [Fact]
    public void OpeningTheContractBoxStampsTheCard()
    {
        Open();
        Click("Open the box");
        Until(() => Shows("Box opened"));
        Assert.False(Shows("Open the box"));
        // Opening the box leaves four stamps switched on in the contract card.
        Assert.Equal(4, Dump().Split(".kc-stamp .on").Length - 1);
    }

    [Fact]
    public void DaresAreAnsweredStartedAndShowProfiles()
    {
        Open();
        Click("Accept", "dare-row");
        Until(() => Shows("You took Lena's dare"));
        Click("Decline", "dare-row");
        // Declining Kito's dare removes it, keeps Lena's answered dare and leaves one friend to
        // dare.
        Until(() => !Shows("Kito dared you") && Shows("You took Lena's dare") && Shows("1 friend you can dare"));
        Assert.False(Shows("Accept"));

        Click("1 friend you can dare");
        Until(() => Dump().Contains("dare-sheet-root") && Shows("Mira"));
        Click(UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None)
            .Select(d => d.rootVisualElement.Q(className: "dare-sheet-root")).First(r => r != null).Q(className: "dare-av"));
        // Tapping the avatar in the dare sheet opens that friend's profile, from which the dare is
        // sent.
        Until(() => Dump().Contains("profile-sheet") && Shows("Level 21"));
        Click("Dare");
        Until(() => Shows("Waiting for Mira to answer") && Shows("No friend to dare right now"));
        Assert.True(Shows("Dare sent"));
    }

    [Fact]
    public void StoriesListTheirStepsAndReloadWhenAStepProgresses()
    {
        Open();
        Spawn<MissionsProgressMng>();
        Click("Story of the week");
        string story = UIDump.Dump(Find("Week 12").parent.parent.parent.parent);
        string[] order = { "\"1 / 2\"", "Kate waves you into the neon alley.", "\"2 / 2\"", "Complete the mission to read on",
            "The secret character", "Bonus", "Unlocks after The secret character" };
        // The expected texts must appear in this order in the story dump. A missing text gives an
        // index of -1, sorts first and fails the assert.
        Assert.Equal(order, order.OrderBy(story.IndexOf).ToArray());
        Click("Week 11");
        Assert.True(Shows("No story this week: its missions unlock one after the other."));
        Assert.True(Shows("Done!") && Shows("In progress"));
        Click("Week 12");

        // Progressing the story's mission 142 reloads the story and reveals its next step.
        Server.ProgressMission(142, 1);
        Until(() => Shows("A masked fighter blocks the way."));
        Assert.Equal(2, Dump().Split("\"Revealed!\"").Length - 1);
    }

    [Fact]
    public void BackGoesHomeAndMoreInfosOpensTheRules()
    {
        var view = Open();
        view.OnMoreInfos();
        // The more-infos button opens the rules page for question 93.
        Until(() => Server.SitePagesVisited.Contains("/site/game/rules/?question=93"));

        view.OnBack();
        EngineHost.Step();
        // After one step the view is destroyed, so the engine's null check reads it as null and
        // the home is back.
        Assert.True(view == null);
        Assert.True(Shows("Rookie") && Shows("Level 12") && Shows("Missions"));
        Assert.DoesNotContain("MissionsView", Dump());
    }
}
