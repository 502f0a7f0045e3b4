/*
 * Runs the missions screen as a UI Toolkit view on top of a presenter that owns the data and the
 * filter state. The view builds its element tree once. After that it redraws single blocks when
 * the presenter raises Changed with a set of flags. PreInitialize builds the tree before it starts
 * the load, hooks the contract and mission-progress events, and OnDisable unhooks them. Nested
 * adapter classes route every call to the game's handlers and API, so the rest of the view calls
 * one place. The season reward track draws one tile per level and fetches each level's rewards
 * lazily into static caches keyed by season, at most three requests at a time, filling tiles as
 * answers arrive.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using NewUI;
using UnityEngine.UIElements;
using UR.Bootstrap;
using UR.Game.Screens;
using UR.Game.Screens.MissionsScreen;

/// <summary>
/// Missions screen as a UI Toolkit view: the season band with its reward
/// track, the contract block, friend dares and the mission lists.
/// </summary>
public class MissionsView : View
{
    // === Site layout state ===
    private readonly Label[] siteStatusCounts = new Label[3];
    /// <summary>
    /// Maps a level id to its tile on the reward track. DisplaySiteTrack rebuilds it, and FillTier,
    /// PlacePrismaZone and the jump helpers read it, so a level id missing here means there is no
    /// tile to fill or scroll to.
    /// </summary>
    private readonly Dictionary<int, VisualElement> siteTiers = new();
    /// <summary>
    /// Holds the level list last drawn on the track. PumpDescs looks levels up here by id, so a
    /// queued id whose level is no longer in the newest list is dropped.
    /// </summary>
    private List<SeasonLevel> siteLevels;
    /// <summary>
    /// The season band and the classic missions section, used as targets by the jump bar links;
    /// siteClassicSec is null while search results replace the sections.
    /// </summary>
    private VisualElement siteSeasonSec, siteClassicSec;
    private VisualElement siteLore, siteClimb, siteGauge, siteClaim;
    private Label siteLoreText, siteLoreMore, siteLevelLine, siteSeasonTitle;
    private VisualElement siteCountdownHost;
    /// <summary>
    /// Tracks whether the lore column is expanded; the Read more button flips it and swaps its own
    /// text to match.
    /// </summary>
    private bool siteLoreOpen;
    /// <summary>
    /// Holds level ids waiting for a reward fetch. descAsked records every id queued for the
    /// current track, so scrolling back over a tile does not queue it a second time.
    /// </summary>
    private readonly Queue<int> descQueue = new();
    private readonly HashSet<int> descAsked = new();
    private VisualElement siteTrackBg;
    /// <summary>
    /// The sticky jump bar and the in-flow spot that reserves its height while the bar is moved;
    /// PinJumpBar keeps the two in step.
    /// </summary>
    private VisualElement jumpBar, jumpSpot;
    /// <summary>
    /// Caps how many reward fetches run at once. PumpDescs starts a new one only when an earlier
    /// one answers.
    /// </summary>
    private const int TrackDescConcurrency = 3;
    /// <summary>
    /// Sets the half-width of the window of levels fetched around the focused tier. With focus
    /// index 3, the window covers indexes 0 to 12.
    /// </summary>
    private const int TrackDescAround = 10;
    // level id → the reward lines every tier shows, fetched on demand.
    private static readonly Dictionary<int, List<string>> levelDescs
        = new Dictionary<int, List<string>>();
    // The rewards of each level, fetched together with levelDescs.
    private static readonly Dictionary<int, List<Reward>> levelRewards
        = new Dictionary<int, List<Reward>>();
    /// <summary>
    /// Records which season the static caches were filled for, keyed by the season end timestamp.
    /// DisplaySiteTrack clears both caches when the current key differs, so rewards from a previous
    /// season are not reused.
    /// </summary>
    private static int levelDescsSeason = -1;
    /// <summary>
    /// Counts reward fetches that have started and not yet answered; PumpDescs compares it with
    /// TrackDescConcurrency before starting another.
    /// </summary>
    private int descInFlight;
    /// <summary>
    /// Stops the horizontal scroll listener from being added again each time the track is redrawn.
    /// </summary>
    private bool trackScrollHooked;

    /// <summary>
    /// Captures the digits after "card:" in a reward line. PrizeOf shows that card for a single
    /// match and a card back for several.
    /// </summary>
    private static readonly Regex CharRx = new Regex("card:(\\d+)");
    /// <summary>
    /// Captures the lower-case name in the first sprite tag of a reward line, with or without an
    /// opening quote.
    /// </summary>
    private static readonly Regex IconRx = new Regex("<sprite name=\"?([a-z]+)");
    /// <summary>
    /// Lists the reward types drawn as an animated currency instead of a card.
    /// </summary>
    private static readonly HashSet<string> CurrencyIcons = new HashSet<string> { "clintz", "credits", "xp" };
    private VisualElement sitePrisma;
    /// <summary>
    /// A shared gradient texture; PrismaGradient builds it once and every Prisma zone marker reuses
    /// it.
    /// </summary>
    private static Texture2D prismaTex;

    /// <summary>
    /// These are read-through views of the presenter's state. The view keeps no copy, so every
    /// redraw reads the current values.
    /// </summary>
    private Dictionary<int, List<PlayerMission>> missions => Presenter.Missions;
    private MissionSeason currentMissionSeason => Presenter.Season;
    private SeasonPlayer currentSeasonPlayer => Presenter.SeasonPlayer;
    private int curCat => Presenter.CurCat;
    private int statusFilter => Presenter.StatusFilter;
    private int sortMode => Presenter.SortMode;
    /// <summary>
    /// Write-only: the value is stored on the presenter as ForceUnfinished, and the view never
    /// reads it back.
    /// </summary>
    public bool ShouldForceUnfinishedFilter
    {
        set => Presenter.ForceUnfinished = value;
    }

    public bool ShouldForcePermanentFilter
    {
        set => Presenter.ForcePermanent = value;
    }

    // Category strip: scope (Standard | Seasonal), each with three sub
    // categories.
    private int Scope => Presenter.Scope;
    /// <summary>
    /// Maps a category strip index to its category id through the presenter's static table.
    /// </summary>
    private static int CatId(int idx) => MissionsPresenter.CatId(idx);

    [Header("UI Toolkit")]
    [SerializeField] private UIDocument document;
    [SerializeField] private StyleSheet themeStyleSheet;

    private MissionsPresenter presenter;
    /// <summary>
    /// Creates the presenter on first access, with the concrete data and navigation adapters.
    /// Changed is subscribed only at creation, so each change reaches the view once, and OnDestroy
    /// removes the handler.
    /// </summary>
    public MissionsPresenter Presenter
    {
        get
        {
            if (presenter == null)
            {
                presenter = new MissionsPresenter(
                    new MissionsData(),
                    new MissionsNavigation());
                presenter.Changed += OnPresenterChanged;
            }
            return presenter;
        }
    }

    private TextField searchField;
    private VisualElement root;
    private VisualElement content;
    private VisualElement mainContent;
    private VisualElement skeleton;
    private VisualElement seasonSection;
    private VisualElement trackBox;
    private ScrollView trackScroll;
    private VisualElement blackMarketBox;
    private VisualElement missionList;
    private Label seasonTitleLbl;
    private Label seasonTimerLbl;
    private Label seasonLevelLbl;
    private Label seasonCountLbl;
    private VisualElement seasonXpBar;
    private VisualElement seasonBanner;
    private VisualElement scopeTabsBox;
    private VisualElement subCatBox;
    /// <summary>
    /// These scope values match the presenter's Scope. With three sub categories per scope, a
    /// category index is scope * 3 + sub index; for example, seasonal sub 2 gives 5.
    /// </summary>
    private const int SCOPE_CLASSIC = 0;
    private const int SCOPE_SEASONAL = 1;
    private const int CATS_PER_SCOPE = 3;
    private VisualElement contractBox;
    private VisualElement daresBox;
    private VisualElement dareSheetRoot;
    private VisualElement dareSheetList;
    /// <summary>
    /// The Escape action registered while the dare sheet is open; it is null when none is
    /// registered.
    /// </summary>
    private KeyboardActionClass dareSheetBackKey;
    private Coroutine seasonTimerCr;
    private readonly List<VisualElement> statusChips = new List<VisualElement>();
    private readonly List<VisualElement> sortChips = new List<VisualElement>();
    /// <summary>
    /// Pairs of label and end timestamp rewritten by MissionTimers. RenderMissions empties the list
    /// on every redraw, so labels from old rows are dropped.
    /// </summary>
    private readonly List<(Label, int)> timerLabels = new List<(Label, int)>();

    /// <summary>
    /// The data adapter handed to the presenter: missions, season infos, contract tasks, dares,
    /// translations and weekly stories, each forwarded to the game's handlers.
    /// </summary>
    private sealed class MissionsData : IMissionsData
    {
        public bool SeasonsUnlocked => ClintCityPassView.Instance.IsFeatureUnlocked(PassFeature.Seasons);

        public void LoadMissions(bool priority, System.Action<Dictionary<int, List<PlayerMission>>> done)
        {
            MissionsHandler.LoadMissions(m => done(m), priority);
        }

        public void LoadSeasonInfos(System.Action<MissionSeason, SeasonPlayer> done)
        {
            MissionsHandler.LoadSeasonInfos((s, p) => done(s, p));
        }

        public bool IsContractTask(int missionId) => ContractHandler.IsTask(missionId);

        /// <summary>
        /// Uses the one-argument translation when no argument is given, and the formatted overload
        /// otherwise.
        /// </summary>
        public string Text(string key, string arg = null) => arg == null ? T._(key) : T._(key, arg);

        public void ClaimContract()
        {
            ContractHandler.Claim(_ => { });
        }

        /// <summary>
        /// Once the server confirms, records the challenger as accepted, then runs the caller's
        /// continuation; the dare rows pass RefreshDares.
        /// </summary>
        public void AcceptDare(Dare d, System.Action done)
        {
            DaresHandler.Accept(d.ID, _ =>
            {
                // Only runs inside the accept callback, so a failed call does not record the
                // challenger.
                DaresHandler.NoteAccepted(d.IDChallenger);
                done();
            });
        }

        public void DeclineDare(Dare d, System.Action done)
        {
            DaresHandler.Decline(d.ID, () =>
            {
                DaresHandler.NoteDeclined(d.IDChallenger);
                done();
            });
        }

        /// <summary>
        /// Fetches the weekly stories. On an API error the callback is not invoked, and a missing
        /// stories array yields an empty list.
        /// </summary>
        public void LoadStories(System.Action<List<MissionStory>> done)
        {
            API.DoSingleApiCall(new APICall("missions.stories",
                null, (data, errors) =>
                {
                    if (errors != null && errors.HasErrors()) return;
                    var result = new List<MissionStory>();
                    var raw = data.Get("stories") as List<object>;
                    if (raw != null)
                        foreach (var o in raw)
                            result.Add(ParseStory(new Data(o)));
                    done(result);
                }));
        }

        // One story from missions.stories with its steps. Missing fields
        // map to a neutral default.
        private static MissionStory ParseStory(Data d)
        {
            // Flags absent from the data read as false. Numbers and strings go through Int and
            // Str, giving 0 and null.
            var s = new MissionStory
            {
                Id = Int(d, "id"),
                Week = Str(d, "week"),
                Date = Int(d, "date"),
                IsStory = d.Exist("isStory") && System.Convert.ToBoolean(d.Get("isStory")),
            };
            // Steps keep the server's order. StoryChain's numbering and "unlocks after" text
            // depend on that order.
            var raw = d.Get("steps") as List<object>;
            if (raw != null)
                foreach (var o in raw)
                {
                    var t = new Data(o);
                    s.Steps.Add(new MissionStoryStep
                    {
                        Id = Int(t, "id"),
                        Role = Str(t, "role"),
                        Unlocked = t.Exist("unlocked") && System.Convert.ToBoolean(t.Get("unlocked")),
                        Done = t.Exist("done") && System.Convert.ToBoolean(t.Get("done")),
                        Line = Str(t, "line"),
                        Description = Str(t, "description"),
                        Quantity = Int(t, "quantity"),
                        Goal = Int(t, "goal"),
                        Points = Int(t, "points"),
                        SecretPicture = Str(t, "secretPicture"),
                    });
                }
            return s;
        }

        /// <summary>
        /// Returns 0 when the key is absent or null. Present values go through Convert.ToInt32, so
        /// a non-numeric string throws FormatException.
        /// </summary>
        private static int Int(Data d, string k) =>
            d.Exist(k) && d.Get(k) != null ? System.Convert.ToInt32(d.Get(k)) : 0;

        // A null/absent field stays null.
        private static string Str(Data d, string k) =>
            d.Exist(k) && d.Get(k) != null ? System.Convert.ToString(d.Get(k)) : null;
    }

    /// <summary>
    /// The navigation adapter: maps each presenter request to a popup, another view or the home
    /// scene.
    /// </summary>
    private sealed class MissionsNavigation : IMissionsNavigation
    {
        public void Alert(string title, string text) => GenericPopupView.Instance.Show(title, text);
        public void PreviewPrizes(string title, string sub, List<string> lines)
        {
            RewardsPreview.ShowServerLines(title, sub, lines);
        }
        public void ShowSeasonLevel(MissionSeason season, SeasonPlayer player)
        {
            SeasonLevelUITKView.Instance.Show(season, player);
        }
        public void Home() => HomeScene.Instance.OnHome();
        public void OpenRules() => LinkURL.OpenSitePage("/game/rules/?question=93");
        public void StartDare(Player target) => DaresHandler.StartDare(target);
        public void ShowProfile(Player p) => ProfileUITKView.Instance.Show(p);
    }

    // === Services: the launcher-side calls the screen makes directly,
    // collected in one place. ===
    private static class Services
    {
        // Scene entry: home background, server background, music and the
        // first onboarding step.
        public static void EnterScreen(GameObject screen)
        {
            // Shows the home background first, then loads the server background onto this screen's
            // object on top of it.
            HomeScene.Instance.ShowHomeBackground();
            HomeScene.Instance.LoadServerBackground(screen, NewsMng.Instance.MobileBackground1URL,
                HomeScene.Instance.HomeBackground);
            SoundMng.Instance.PlayMusic("music_home_*", true);
            OnboardingMng.Instance.DoneFirstOnboardingStep();
        }
        // Fires after every contract change — see OnContractChanged.
        public static event System.Action ContractChanged
        {
            // The custom accessors forward straight to ContractHandler.OnChanged, so unsubscribing
            // here removes the handler from ContractHandler itself.
            add => ContractHandler.OnChanged += value;
            remove => ContractHandler.OnChanged -= value;
        }

        public static void RefreshContract()
        {
            ContractHandler.Refresh(null);
        }

        // The handler's last known state + claim.
        public static Contract LastContract => ContractHandler.Last;
        public static ContractClaim LastContractClaim => ContractHandler.LastClaim;

        public static bool DaresEnabled => DaresHandler.IsEnabled;

        public static void GetDaresState(
            System.Action<List<Dare>, Dare, List<Dare>, long, long> done)
        {
            DaresHandler.GetState(done);
        }

        public static void GetDarePlayerMissions(int idPlayer,
            System.Action<bool, string, List<DareMission>> done, bool silent = false)
        {
            DaresHandler.GetPlayerMissions(idPlayer, done, silent);
        }

        public static void LoadOnlineFollowed(System.Action<List<Player>, bool> done)
        {
            CommunityHandler.LoadOnlineFollowed(done);
        }

        public static void FindPlayer(long id, System.Action<Player> done)
        {
            CommunityHandler.FindPlayerByID(id, done);
        }

        public static void GetSeasonLevels(System.Action<List<SeasonLevel>> done)
        {
            MissionsHandler.GetLevels(done);
        }

        public static void GetSeasonLevelReward(SeasonLevel level,
            System.Action<List<Reward>, List<string>> done)
        {
            MissionsHandler.GetSeasonLevelReward(level, done);
        }

        public static void ClaimSeasonLevelReward(SeasonLevel level,
            System.Action<List<Reward>> done)
        {
            MissionsHandler.ClaimSeasonLevelReward(level, done);
        }

        public static void ClaimAllSeasonLevels(
            System.Action<List<int>, List<Reward>, int> done, System.Action failed)
        {
            // Claims one batch of season levels in a single call. It parses the claimed level ids,
            // the rewards granted and the count still remaining.
            API.DoSingleApiCall(new APICall("missions.claimAll", null,
                (data, errors) =>
                {
                    // Any API error goes to failed, and done is skipped.
                    if (errors != null && errors.HasErrors()) { failed(); return; }
                    var levels = new List<int>();
                    var lvlObjs = data.Get("levels") as List<object>;
                    if (lvlObjs != null) foreach (var o in lvlObjs) levels.Add(System.Convert.ToInt32(o));
                    var rewards = new List<Reward>();
                    var rewObjs = data.Get("rewards") as List<object>;
                    if (rewObjs != null) foreach (var o in rewObjs) rewards.Add(new Reward(new Data(o)));
                    // A missing remaining field counts as 0, which ends ClaimAllLevels' loop after
                    // this batch.
                    var remaining = data.Exist("remaining")
                        ? System.Convert.ToInt32(data.Get("remaining")) : 0;
                    done(levels, rewards, remaining);
                }));
        }

        public static void ShowRewards(List<Reward> rewards) =>
            RewardsView.Instance.ShowRewards(rewards);

        public static void ShowLightRewards(List<Reward> rewards) =>
            LightRewardsView.Instance.ShowRewards(rewards);

        public static void Alert(string title, string text) => GenericPopupView.Instance.Show(title, text);

        public static void RefreshDockNotifications() => DockView.Instance?.RefreshNotifications();
        public static void RefreshHomeNotifications()
        {
            // Refreshes the home icons only when the home scene exists and its view is active.
            if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
                HomeScene.Instance.HomeView.RefreshNotificationsIcons();
        }
    }

    private static class MissionsSvc
    {
        public static KeyboardMng Keyboard => KeyboardMng.Instance;

        // Reads a cached collection card by id.
        public static bool TryCollectionCard(int id, out Card card)
        {
            // The card stays null and the result is false when the card database is not loaded or
            // has no such id.
            card = null;
            return CardsDB.Instance != null && CardsDB.Instance.CollectionCards.TryGetValue(id, out card);
        }
    }
    /// <summary>
    /// These are thin forwards to the presenter; sorting, lookups and navigation rules all live
    /// there.
    /// </summary>
    private IEnumerable<PlayerMission> SortMissions(List<PlayerMission> list) => Presenter.Sort(list);
    public PlayerMission GetMissionByID(int id) => Presenter.MissionByID(id);
    public void OnBack() => Presenter.Back();
    public void OnMoreInfos() => Presenter.MoreInfos();

    private IMissionsViewComposition composition;
    /// <summary>
    /// The layout composition for the current UI platform, created on first use and then kept for
    /// the view's lifetime.
    /// </summary>
    private IMissionsViewComposition Composition =>
        composition ?? (composition = CreateComposition(UiPlatforms.Current()));
    private IMissionsViewComposition CreateComposition(UiPlatform p) =>
        UiCompositions.Create<IMissionsViewComposition>(p);

    private void OnDestroy()
    {
        // Unsubscribes before disposing, so a late change raised during disposal does not reach
        // this view.
        if (presenter != null) presenter.Changed -= OnPresenterChanged;
        presenter?.Dispose();
    }

    private void OnPresenterChanged(MissionsChange c)
    {
        // Several flags can arrive together, and each redraws only its own block. State hides the
        // skeleton and shows the main content, which requires BuildSkeleton to have created both.
        if ((c & MissionsChange.State) != 0) {
            skeleton.style.display = DisplayStyle.None;
            mainContent.style.display = DisplayStyle.Flex;
            seasonSection.style.display = SeasonsUnlocked ? DisplayStyle.Flex : DisplayStyle.None;
        }
        if ((c & MissionsChange.SeasonInfos) != 0)
            DisplaySeasonInfos(currentMissionSeason, currentSeasonPlayer);
        if ((c & MissionsChange.Track) != 0)
            DisplaySeasonTrack();
        if ((c & MissionsChange.TabSelection) != 0)
            RefreshTabs();
        if ((c & MissionsChange.FilterChips) != 0)
            RefreshFilterChips();
        if ((c & MissionsChange.MissionList) != 0)
            RenderMissions();
        if ((c & MissionsChange.Contract) != 0)
            BuildContractBlock();
        // A dares change also restarts the minute-timer coroutine through the stored handle.
        if ((c & MissionsChange.Dares) != 0) {
            BuildDaresEncart();
            Coroutines.SecureStart(MissionTimers(), ref missionTimersCr);
        }
    }

    private bool SeasonsUnlocked => Presenter.SeasonsUnlocked;

    protected override IEnumerator PreInitialize()
    {
        // Scene services run before the wait, so the background and music start while the document
        // is still coming up.
        Services.EnterScreen(gameObject);
        while (document == null || document.rootVisualElement == null) yield return null;

        // The tree must exist before StartLoad, because presenter changes write straight into the
        // skeleton and main content.
        BuildSkeleton();
        Telemetry.ScreenView("missions_view");
        skeleton.style.display = DisplayStyle.Flex;

        StartLoad();
        // Unhooked first so re-entering the screen never stacks a second handler.
        Services.ContractChanged -= OnContractChanged;
        Services.ContractChanged += OnContractChanged;
        MissionsProgressMng.MissionsProgressed -= OnMissionsProgressed;
        MissionsProgressMng.MissionsProgressed += OnMissionsProgressed;
        // The refresh is requested only after the handler is attached, so the refreshed contract
        // is not missed.
        Services.RefreshContract();
        yield return null;
    }

    protected override IEnumerator PostInitializeWithAnimationsDone()
    {
        yield return null;
    }

    private void OnDisable()
    {
        CloseDareCandidatesSheet();
        // The sheet close above also drops its Escape action. PreInitialize hooks both events
        // again when the screen is entered.
        Services.ContractChanged -= OnContractChanged;
        MissionsProgressMng.MissionsProgressed -= OnMissionsProgressed;
    }

    private void OnContractChanged()
    {
        // this == null is Unity's destroyed-object check; the handler can still fire after the
        // component has been destroyed.
        if (this == null || !isActiveAndEnabled) return;
        BuildContractBlock();
        RenderMissions();
    }

    private void OnMissionsProgressed(List<int> ids)
    {
        // Passes the progressed mission ids to the presenter, which raises the flags for whatever
        // needs redrawing.
        if (this == null || !isActiveAndEnabled) return;
        Presenter.MissionsProgressed(ids);
    }

    private Coroutine missionTimersCr;

    // === Loading pipeline ===
    private void StartLoad() => Presenter.Load();

    /// <summary>
    /// Hands the presenter a check of whether this view is still active and enabled.
    /// </summary>
    public void RefreshMissionsList() => Presenter.Refresh(() => isActiveAndEnabled);

    private void BuildSkeleton()
    {
        CloseDareCandidatesSheet();
        root = document.rootVisualElement;
        // Rebuilding starts from an empty root. The sheet references are dropped because they
        // pointed into the old tree.
        root.Clear();
        dareSheetRoot = null;
        dareSheetList = null;
        // The theme sheet is added only once, even when the tree is rebuilt.
        if (themeStyleSheet != null && !root.styleSheets.Contains(themeStyleSheet))
            root.styleSheets.Add(themeStyleSheet);
        PlatformStyles.Add(root);
        root.AddToClassList("root");
        root.AddToClassList("screen-root");
        root.pickingMode = PickingMode.Ignore;

        var scroll = new ScrollView(ScrollViewMode.Vertical);
        scroll.verticalScrollerVisibility = ScrollerVisibility.Hidden;
        scroll.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        scroll.AddToClassList("screen-scroll");
        UITK.ClearDock(scroll);
        UITK.EnableDragScroll(scroll);
        root.Add(scroll);
        content = UITK.E("stage-content");
        scroll.Add(content);

        // The composition frames root, scroll and content for the current platform and supplies
        // the scroll's bottom margin from the safe area.
        var comp = Composition;
        comp.Frame(root, scroll, content);
        System.Action applyChrome = () =>
        {
            UITK.GetSafeArea(root, out float safeTop, out float safeBottom);
            root.style.paddingTop = UITK.ScreenTop(root);
            scroll.style.marginBottom = comp.ScrollBottom(safeBottom);
        };
        // Chrome is recomputed on every geometry change of the root and whenever the screen top
        // changes, so rotation or resize keeps the padding right.
        root.RegisterCallback<GeometryChangedEvent>(_ => applyChrome());
        UITK.BindScreenTop(root, applyChrome);

        // The skeleton and the main content sit side by side in content. OnPresenterChanged swaps
        // their display once the state arrives.
        skeleton = BuildLoadingSkeleton();
        content.Add(skeleton);
        mainContent = UITK.E(null);
        mainContent.style.display = DisplayStyle.None;
        content.Add(mainContent);
        BuildSiteBody();
    }

    private VisualElement BuildLoadingSkeleton()
    {
        var skel = UITK.E("skel");
        skel.Add(UITK.E("sk-card"));
        skel.Add(UITK.E("sk-title"));
        var track = UITK.E("sk-track");
        for (int i = 0; i < 4; i++) track.Add(UITK.E("sk-tier"));
        skel.Add(track);
        skel.Add(UITK.E("sk-title"));
        for (int i = 0; i < 7; i++) skel.Add(UITK.E("sk-mrow"));
        // Toggling "pulse" every 900 ms makes the placeholders blink; the schedule lives on the
        // skeleton element itself.
        skel.schedule.Execute(() => skel.ToggleInClassList("pulse")).Every(900);
        return skel;
    }

    // === Kate's contract: top block + the click-to-claim commitment ===
    // Rebuilt on every screen activation and every contract change.
    private void BuildContractBlock()
    {
        // Does nothing before BuildSiteBody has created the box. After clearing, a missing or
        // closed contract leaves the box empty.
        if (contractBox == null) return;
        contractBox.Clear();

        var c = Services.LastContract;
        if (c == null || !c.IsOpen) return;

        contractBox.Add(BuildSecHeader(T._("Kate's contract")));
        var panel = UITK.E("kc-panel");

        var head = UITK.E("kc-head");
        var gift = UITK.E("kc-box");
        var box = Services.LastContractClaim;
        // Gold counts only once the box is opened and a claim is known.
        bool golden = c.BoxOpened && box != null && box.IsGold;
        // The box has three states: opened, ready when it can open, and locked otherwise.
        gift.AddToClassList(c.BoxOpened ? "opened" : c.BoxCanOpen ? "ready" : "locked");
        if (golden) gift.AddToClassList("gold");
        gift.Add(UITK.L("fas kc-box-ic",
            c.BoxOpened ? "\uf49e" : c.BoxCanOpen ? "\uf06b" : "\uf023")); // open box / gift / lock
        head.Add(gift);

        var info = UITK.E("kc-info");
        info.Add(UITK.L("kc-state", c.BoxOpened
            ? (golden ? T._("Golden box opened") : T._("Box opened"))
            : c.BoxCanOpen
                ? T._("Your box is ready")
                : T._("Finish the three tasks to open the box")));
        // Countdown to the contract's end, refreshed once a second.
        var deadline = UITK.L("kc-timer", "");
        // Formats the seconds left as hours, minutes and seconds; 3725 s gives "01:02:05". Hours
        // are not capped at 24, so 90000 s reads "25:00:00".
        void RefreshDeadline()
        {
            long left = c.SecondsLeft;
            deadline.text = T._("Ends in {0}",
                string.Format("{0:00}:{1:00}:{2:00}", left / 3600, left / 60 % 60, left % 60));
        }
        RefreshDeadline();
        // Ticks once a second. Because c is captured, the countdown keeps reading this contract
        // object until the block is rebuilt.
        deadline.schedule.Execute(RefreshDeadline).Every(1000);
        info.Add(deadline);
        head.Add(info);
        panel.Add(head);

        foreach (var t in c.Tasks) panel.Add(BuildContractTask(t));

        // Loyalty card; the last case is marked.
        if (c.CardSize > 0) {
            var row = UITK.E("kc-card");
            // One stamp per card slot: slots below CardStamps get the check, and the rest show
            // their 1-based number. A card of 7 with 3 stamps gives checks on slots 1 to 3 and
            // numbers 4 to 7.
            for (int i = 0; i < c.CardSize; i++) {
                var stamp = UITK.L(i < c.CardStamps ? "fas kc-stamp on" : "fas kc-stamp",
                    i < c.CardStamps ? "\uf00c" : (i + 1).ToString()); // check / day number
                if (i == c.CardSize - 1) stamp.AddToClassList("last");
                row.Add(stamp);
            }
            panel.Add(row);
            if (c.CardJokerUsed)
                panel.Add(UITK.L("tiny t3 kc-note",
                    T._("Joker used: one more missed day starts a new card.")));
        }

        // The claim button appears only while the box can open and has not been opened.
        if (c.BoxCanOpen && !c.BoxOpened) {
            Label cta = null;
            cta = UITK.Btn("gbtn komik block kc-cta", T._("Open the box"), () => {
                // Disabled at once, so a second tap sends no second claim while the first is
                // pending.
                cta.SetEnabled(false);
                Presenter.ClaimContract();
            });
            panel.Add(cta);
        }

        contractBox.Add(panel);
    }

    private VisualElement BuildContractTask(ContractTask t)
    {
        // The whole row opens a preview of the server's reward lines.
        var row = UITK.E(t.IsDone ? "kc-task done" : "kc-task");
        var col = UITK.E("mb");
        col.Add(UITK.L("mn", t.Name));
        if (!string.IsNullOrEmpty(t.Description))
            col.Add(UITK.RichText("mdsc", t.Description, 14));
        if (!t.IsDone) {
            var prog = UITK.E("mprog-row");
            // The bar fills progress / goal, so 3 of 4 gives 0.75; a goal of 0 gives an empty bar
            // instead of a division by zero.
            prog.Add(UITK.Bar(t.Goal > 0 ? (float)t.Progress / t.Goal : 0f));
            prog.Add(UITK.L("mprog", t.Progress + " / " + t.Goal));
            col.Add(prog);
        }
        row.Add(col);
        if (t.IsDone) row.Add(UITK.L("chk fa", "\uf058"));
        UITK.OnClick(row, () => {
            // The tap does nothing when every reward line is null or empty.
            if (t.RewardsDescription == null || !t.RewardsDescription.Any(p => !string.IsNullOrEmpty(p))) return;
            NewUI.RewardsPreview.ShowServerLines(t.Name, T._("Waiting in Kate's box:"),
                t.RewardsDescription);
        });
        return row;
    }

    // === Dares: received + sent duels under the contract ===
    private void BuildDaresEncart()
    {
        // Clears the box and stops when dares are disabled; otherwise the state arrives
        // asynchronously.
        if (daresBox == null) return;
        daresBox.Clear();
        if (!Services.DaresEnabled) return;

        Services.GetDaresState((proposed, active, outgoing, owedTotal, owedByTotal) =>
        {
            // The box may have been detached by the time the state arrives. The second Clear
            // removes anything added since the first one.
            if (daresBox == null || daresBox.panel == null) return;
            daresBox.Clear();
            daresBox.Add(BuildSecHeader(" " + T._("Friend dares")));

            // Received dares that need an answer come first, then the active dare, then dares the
            // player sent.
            foreach (var d in proposed)
                daresBox.Add(BuildDareRow(d, iAmRunner: true, needsAnswer: true));
            if (active != null)
                daresBox.Add(BuildDareRow(active, iAmRunner: true, needsAnswer: false));
            foreach (var d in outgoing)
                daresBox.Add(BuildDareRow(d, iAmRunner: false, needsAnswer: false));

            // Candidates: online friends who are not already in a dare
            // with you, filled in when the online list arrives.
            var paired = new HashSet<long>();
            // Incoming and active dares are keyed by the challenger, and outgoing ones by the
            // target, because the friend on the other side sits in a different field.
            foreach (var d in proposed) paired.Add(d.IDChallenger);
            if (active != null) paired.Add(active.IDChallenger);
            foreach (var d in outgoing) paired.Add(d.IDTarget);

            var candidates = UITK.E(null);
            daresBox.Add(candidates);
            BuildDareCandidates(candidates, paired);

            Services.RefreshDockNotifications();
        });
    }

    // Async fill for the candidates section: online friends only,
    // already-paired players excluded.
    private void BuildDareCandidates(VisualElement host,
        HashSet<long> paired)
    {
        // A loading hint shows until the online friends list answers; the host is checked for
        // attachment again on arrival.
        var hint = UITK.L("msub", T._("Loading..."));
        host.Add(hint);

        Services.LoadOnlineFollowed((players, hasNext) =>
        {
            if (host.panel == null) return;
            host.Remove(hint);
            // Keeps online friends who are not already paired with the player in a dare.
            var candidates = players.Where(p => p.IsFriend && !paired.Contains(p.ID)).ToList();
            // If the side sheet is open, it is refreshed with the same list.
            if (dareSheetList != null) FillDareCandidatesSheet(candidates);
            if (candidates.Count == 0) {
                host.Add(UITK.L("msub", T._("No friend to dare right now")));
                return;
            }
            host.Add(BuildDareCandidatesCountRow(candidates));
        });
    }

    private VisualElement BuildDareCandidatesCountRow(List<Player> candidates)
    {
        var row = UITK.E("mrow dare-cands-row");
        var col = UITK.E("mb");
        // The singular text is used for exactly one candidate, and the counted form otherwise.
        col.Add(UITK.L("mn", candidates.Count == 1
            ? T._("1 friend you can dare")
            : T._("{0} friends you can dare", candidates.Count)));
        row.Add(col);
        row.Add(UITK.L("dare-cands-chev", "\uf054")); // fa-angle-right
        UITK.OnClick(row, () => OpenDareCandidatesSheet(candidates));
        return row;
    }

    // Side sheet listing the dare candidates, over a dimming scrim.
    private void OpenDareCandidatesSheet(List<Player> candidates)
    {
        // Opens only once: a call while the sheet is already open, or before the root exists, is
        // ignored.
        if (root == null || dareSheetRoot != null) return;

        dareSheetRoot = UITK.E("gp-root dare-sheet-root");
        var scrim = UITK.E("scrim");
        UITK.OnClick(scrim, CloseDareCandidatesSheet);
        dareSheetRoot.Add(scrim);

        var sheet = UITK.E("sheet gp-sheet");
        UITK.ClearDock(sheet);
        sheet.Add(UITK.E("grab"));

        var head = UITK.E("sh-head");
        var titleCol = UITK.E(null);
        titleCol.style.flexGrow = 1;
        titleCol.Add(UITK.L("h3", T._("Friends you can dare")));
        head.Add(titleCol);
        head.Add(UITK.CloseBtn(CloseDareCandidatesSheet));
        sheet.Add(head);

        var scroll = UITK.SheetScroll(null);
        scroll.style.flexGrow = 1;
        scroll.style.minHeight = 0;
        // Swiping the list closes the sheet.
        UITK.EnableSheetSwipe(scroll, sheet, CloseDareCandidatesSheet);
        dareSheetList = scroll.contentContainer;
        sheet.Add(scroll);
        dareSheetRoot.Add(sheet);
        root.Add(dareSheetRoot);
        FillDareCandidatesSheet(candidates);

        scrim.AddToClassList("on");
        sheet.AddToClassList("on");
        UITK.SheetIn(sheet);

        // Escape closes the sheet. Its priority is one above the highest registered escape action,
        // so it handles Escape before any action registered earlier.
        if (dareSheetBackKey == null && MissionsSvc.Keyboard != null)
        {
            var escEvent = new UnityEvent();
            escEvent.AddListener(CloseDareCandidatesSheet);
            dareSheetBackKey = new KeyboardActionClass(
                MissionsSvc.Keyboard.GetHighestEscapePriority() + 1,
                KeyCode.Escape, escEvent, true);
            MissionsSvc.Keyboard.RegisterAction(dareSheetBackKey);
        }
    }

    private void FillDareCandidatesSheet(List<Player> candidates)
    {
        if (dareSheetList == null) return;
        dareSheetList.Clear();
        if (candidates.Count == 0)
        {
            dareSheetList.Add(UITK.L("msub", T._("No friend to dare right now")));
            return;
        }
        foreach (var player in candidates)
            dareSheetList.Add(BuildDareCandidateRow(player));
    }

    private void CloseDareCandidatesSheet()
    {
        // The Escape action is unregistered even when the sheet itself is already gone.
        if (dareSheetBackKey != null)
        {
            if (MissionsSvc.Keyboard != null)
                MissionsSvc.Keyboard.UnregisterAction(dareSheetBackKey);
            dareSheetBackKey = null;
        }
        if (dareSheetRoot == null) return;
        // The fields are cleared before the close animation, so a new Open can start while the old
        // sheet slides out; the old root removes itself when the animation ends.
        var gone = dareSheetRoot;
        dareSheetRoot = null;
        dareSheetList = null; // rows are rebuilt by the next Open

        UITK.CloseSheet(gone.Q(null, "scrim"), gone.Q(null, "gp-sheet"), gone.RemoveFromHierarchy);
    }

    // Avatar + name/cert badge + "Online" + Dare.
    private VisualElement BuildDareCandidateRow(Player p)
    {
        // Candidate row: the avatar opens the profile, and Dare closes the sheet before asking the
        // presenter to start the dare.
        var row = UITK.E("mrow dare-row");
        var av = UITK.E("mi dare-av");
        av.Add(UITK.Avatar(p, "dare-av-img"));
        UITK.OnClick(av, () => Presenter.ShowProfile(p));
        row.Add(av);
        var col = UITK.E("mb");
        var name = UITK.E("nm-row");
        name.Add(UITK.L("mn", p.Name));
        var badge = UITK.CertBadge(p);
        if (badge != null) name.Add(badge);
        col.Add(name);
        col.Add(UITK.L("mdsc", T._("Online")));
        row.Add(col);
        var acts = UITK.E("dare-acts");
        acts.Add(UITK.Btn("btn sm primary", T._("Dare"), () =>
        {
            CloseDareCandidatesSheet();
            Presenter.Dare(p);
        }));
        row.Add(acts);
        return row;
    }

    private VisualElement BuildDareRow(Dare d, bool iAmRunner, bool needsAnswer)
    {
        var row = UITK.E("mrow dare-row");
        // iAmRunner means the player runs the mission, so the other player is the challenger;
        // otherwise the other player is the target.
        var otherID = iAmRunner ? d.IDChallenger : d.IDTarget;

        var av = UITK.E("mi dare-av");
        row.Add(av);

        var col = UITK.E("mb");
        col.Add(UITK.L("mn", d.MissionLabel));
        var who = UITK.L("mdsc", "");
        col.Add(who);

        // Mission progress: a bar hidden until loaded — the runner's own
        // missions are already in the client, the challenger's are fetched.
        var pr = UITK.E("mprog-row");
        pr.style.display = DisplayStyle.None;
        var bar = UITK.Bar(0f);
        bar.AddToClassList(iAmRunner ? "mine" : "theirs");
        var progTxt = UITK.L("mprog", "");
        pr.Add(bar);
        pr.Add(progTxt);
        col.Add(pr);

        void SetProgress(int quantity)
        {
            // Progress shows only for a positive goal. The fill is clamped, so 7 of 5 fills 100%
            // while the text reads "7 / 5".
            if (d.QuantityGoal <= 0) return;
            var fill = bar.Q<VisualElement>(null, "fill");
            if (fill != null)
                fill.style.width = new StyleLength(Length.Percent(
                    Mathf.Clamp01((float)quantity / d.QuantityGoal) * 100f));
            progTxt.text = quantity + " / " + d.QuantityGoal;
            pr.style.display = DisplayStyle.Flex;
        }

        // The runner's progress comes from the missions already loaded. The challenger's side is
        // fetched by player id, and a mission missing from either source keeps the bar hidden.
        if (iAmRunner)
        {
            var mine = Presenter.FindPlayerMission(d.IDMission);
            if (mine != null) SetProgress(mine.Quantity);
        }
        else
        {
            // Silent: the progress bar just stays hidden without it.
            Services.GetDarePlayerMissions(otherID, (dareable, reason, missions) =>
            {
                if (row.panel == null) return;
                var dm = missions.Find(x => x.IDMission == d.IDMission);
                if (dm != null) SetProgress(dm.Quantity);
            }, silent: true);
        }
        // Dares still waiting for an answer count down to the accept deadline; the others count
        // down to the mission end.
        col.Add(DeadlineLabel(needsAnswer ? d.AcceptDeadline : d.MissionDateEnd,
            needsAnswer ? T._("{0} left to accept") : T._("{0} left")));
        row.Add(col);

        if (needsAnswer)
        {
            var acts = UITK.E("dare-acts");
            // Accept and Decline both re-read the whole dares block once the server confirms.
            acts.Add(UITK.Btn("btn sm primary", T._("Accept"), () =>
                Presenter.AcceptDare(d, RefreshDares)));
            acts.Add(UITK.Btn("btn sm", T._("Decline"), () =>
                Presenter.DeclineDare(d, RefreshDares)));
            row.Add(acts);
        }

        // Who is this dare with — fetched async.
        BindDarePlayer(av, who, otherID, iAmRunner, needsAnswer, d.Status);
        return row;
    }

    // Re-read the block after every confirmed accept/decline. No-op once
    // the screen is gone: the callbacks can fire after the player has left.
    public void RefreshDares()
    {
        // Stops once the object is destroyed or inactive, because accept and decline callbacks can
        // land after the player has left.
        if (this == null || !gameObject.activeInHierarchy) return;
        BuildDaresEncart();
    }

    // The other player: avatar + name-based status line.
    private void BindDarePlayer(VisualElement av, Label who, long otherID,
        bool iAmRunner, bool needsAnswer, int status)
    {
        // Draws the avatar, makes it open the profile, and picks the status text from needsAnswer,
        // iAmRunner and status.
        void Render(Player p)
        {
            av.Clear();
            av.Add(UITK.Avatar(p, "dare-av-img"));
            UITK.OnClick(av, () => Presenter.ShowProfile(p));
            // The texts cover four cases: dared you, took their dare, waiting for an answer when
            // status is 0, and took your dare.
            who.text = needsAnswer ? T._("{0} dared you", p.Name)
                : iAmRunner ? T._("You took {0}'s dare", p.Name)
                : status == 0 ? T._("Waiting for {0} to answer", p.Name)
                : T._("{0} took your dare", p.Name);
        }
        // Players are cached per id in a static map shared by every instance. A null lookup result
        // is neither cached nor rendered, so the row keeps its blank avatar.
        if (darePlayers.TryGetValue(otherID, out var cached) && cached != null) { Render(cached); return; }
        Services.FindPlayer(otherID, p =>
        {
            if (p == null) return;
            darePlayers[otherID] = p;
            Render(p);
        });
    }

    /// <summary>
    /// The cache of other players looked up for dare rows. It is static, so it outlives a single
    /// visit to the screen.
    /// </summary>
    private static readonly Dictionary<long, Player> darePlayers = new Dictionary<long, Player>();

    // A countdown label refreshed every minute.
    private Label DeadlineLabel(long end, string pattern)
    {
        var lbl = UITK.L("msub", "");
        void Refresh()
        {
            // The text is empty once the end has passed. Otherwise the pattern receives the
            // formatted time left and refreshes every 60 s on the label's own schedule.
            lbl.text = end > AcuteUtils.Timestamp
                ? string.Format(pattern, AcuteText.GetTimerTextFromTimestamp(end, true, -1, true, true))
                : "";
        }
        Refresh();
        lbl.schedule.Execute(Refresh).Every(60000);
        return lbl;
    }

    private IEnumerator MissionTimers()
    {
        // Every 60 s of real time, rewrites each registered timer label; an end that has passed
        // clears its text. Runs while the object is active and not destroyed.
        while (this != null && gameObject.activeSelf)
        {
            yield return new WaitForSecondsRealtime(60f);
            if (this == null) yield break;
            long now = AcuteUtils.Timestamp;
            foreach (var (label, end) in timerLabels)
            {
                if (label != null)
                    label.text = end > now
                        ? "\uf252 " + AcuteText.GetTimerTextFromTimestamp(end, true, -1, true, true)
                        : "";
            }
        }
    }

    // A section label above a panel block.
    private VisualElement BuildSecHeader(string title)
    {
        var c = UITK.E("sec-h");
        c.Add(UITK.L("h2", title));
        return c;
    }

    private VisualElement ScopeTab(string label, int scope)
    {
        // The tab is marked active when its scope is the presenter's scope. A tap only asks the
        // presenter to switch; the redraw comes back through the change flags.
        var tab = UITK.L(Scope == scope ? "mscope-tab act" : "mscope-tab", label);
        UITK.OnClick(tab, () => Presenter.SelectScope(scope));
        return tab;
    }

    // Live search: filters the missions as you type.
    private VisualElement BuildSearchBox()
    {
        var box = UITK.E("search");
        box.Add(UITK.L(null, "\uf002")); // fa-magnifying-glass
        searchField = new TextField();
        var ph = UITK.L("search-ph", T._("Search a mission..."));
        ph.pickingMode = PickingMode.Ignore; // clicks land on the field, not the label
        searchField.Add(ph);
        searchField.RegisterValueChangedCallback(evt => {
            // The placeholder shows only while the field is empty. Every change goes to the
            // presenter, which drives the Searching state.
            ph.style.display = string.IsNullOrEmpty(evt.newValue) ? DisplayStyle.Flex : DisplayStyle.None;
            Presenter.SetSearch(evt.newValue);
        });
        TextFieldSubmit.SubmitOnEnter(searchField, null);
        box.Add(searchField);
        var clear = UITK.L("clr", "\uf00d"); // fa-xmark
        // Clearing sets an empty value, which fires the change callback above and resets the
        // search.
        UITK.OnClick(clear, () => searchField.value = "");
        box.Add(clear);
        return box;
    }

    // Status + sort as two labelled chip rows.
    private VisualElement BuildFilterGroups()
    {
        // Both rows refill the shared chip lists that RefreshFilterChips restyles by index.
        var box = UITK.E("filters mfilters");
        statusChips.Clear();
        box.Add(BuildChoiceRow(T._("Status"),
            new[] { "All", "In progress", "Completed" }, statusChips,
            () => statusFilter, i => Presenter.SetStatus(i)));
        sortChips.Clear();
        box.Add(BuildChoiceRow(T._("Sort"),
            new[] { "By date", "By progression" }, sortChips,
            () => sortMode, i => Presenter.SetSort(i)));
        return box;
    }

    private VisualElement BuildChoiceRow(string label, string[] options,
        List<VisualElement> chips, System.Func<int> get, System.Action<int> set)
    {
        var group = UITK.E("fgroup");
        group.Add(UITK.L("fl", label));
        var row = UITK.E("chip-row");
        for (int i = 0; i < options.Length; i++)
        {
            int idx = i;
            // get() is read while building, so the active chip reflects the state at build time;
            // later changes go through RefreshFilterChips.
            var chip = UITK.L(i == get() ? "chip act" : "chip", T._(options[i]));
            UITK.OnClick(chip, () => set(idx));
            chips.Add(chip);
            row.Add(chip);
        }
        group.Add(row);
        return group;
    }

    private void RefreshFilterChips()
    {
        // Chip i is active when i equals the current status or sort value, which relies on the
        // lists being filled in value order rather than display order.
        for (int i = 0; i < statusChips.Count; i++) {
            statusChips[i].EnableInClassList("act", i == statusFilter);
            // A search disables the status filters.
            statusChips[i].SetEnabled(!Searching);
        }
        for (int i = 0; i < sortChips.Count; i++)
            sortChips[i].EnableInClassList("act", i == sortMode);
    }

    // Season card: banner background, time left, title, level and mission
    // count, and a link to the season details.
    private VisualElement BuildSeasonCard()
    {
        // The gradient stays visible until LoadBanner sets the banner image and adds "on".
        var card = UITK.E("season-card season-edge");
        UITK.SetGradient(card, "#241a3a,#14101e"); // fallback until the banner lands
        seasonBanner = UITK.E("ev-banner");
        seasonBanner.pickingMode = PickingMode.Ignore; // the details link rides on top
        var dim = UITK.E("nf-dim"); dim.pickingMode = PickingMode.Ignore;
        seasonBanner.Add(dim);
        card.Add(seasonBanner);

        var top = UITK.E("sc-top");
        top.Add(UITK.L("sc-badge", T._("SEASON PASS")));
        seasonTimerLbl = UITK.L("sc-time", "");
        top.Add(seasonTimerLbl);
        card.Add(top);

        seasonTitleLbl = UITK.L("sc-title", "");
        card.Add(seasonTitleLbl);

        var lvl = UITK.E("sc-lvl");
        seasonLevelLbl = UITK.L("lvl-badge", "-");
        lvl.Add(seasonLevelLbl);
        var meta = UITK.E("lvl-meta");
        var xp = UITK.E("xp");
        xp.Add(UITK.L(null, T._("Missions")));
        seasonCountLbl = UITK.L(null, "-");
        xp.Add(seasonCountLbl);
        meta.Add(xp);
        seasonXpBar = UITK.Bar(0);
        meta.Add(seasonXpBar);
        lvl.Add(meta);
        card.Add(lvl);

        var details = UITK.L("sc-lore", T._("More informations") + " ›");
        UITK.OnClick(details, () => Presenter.ShowSeasonDetails());
        card.Add(details);
        return card;
    }

    private void LoadBanner(string url, VisualElement ve)
    {
        // ImageAPI.LoadImage fills a UGUI Image, so it runs on a hidden
        // throwaway child whose sprite is copied, then discarded.
        if (string.IsNullOrEmpty(url) || ve == null) return;
        // ImageAPI needs a UGUI Image. The throwaway object is parented to this view and disabled
        // so it never draws.
        var go = new GameObject("imgloader", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image));
        go.transform.SetParent(transform, false);
        var img = go.GetComponent<UnityEngine.UI.Image>();
        img.enabled = false;
        ImageAPI.LoadImage(gameObject, url, img, () =>
        {
            // Applies the sprite only if it loaded and the target is still attached. The loader
            // object is destroyed either way.
            if (img != null && img.sprite != null && ve.panel != null) {
                ve.style.backgroundImage = new StyleBackground(img.sprite);
                ve.AddToClassList("on");
            }
            if (go != null) Destroy(go);
        });
    }

    private void DisplaySeasonInfos(MissionSeason season, SeasonPlayer seasonPlayer)
    {
        // Fills the card labels and the band. The Prisma marker is placed at the end in case the
        // track was drawn before the season arrived.
        seasonTitleLbl.text = season == null ? T._("No current season") : season.Title;
        if (season != null && !string.IsNullOrEmpty(season.BannerURL))
            LoadBanner(season.BannerURL, seasonBanner);
        seasonLevelLbl.text = seasonPlayer == null ? "-" : seasonPlayer.Level.ToString();
        // The bar fills completed / total: 3 of 12 gives 25%, and no missions gives 0.
        Presenter.SeasonCounts(out int completed, out int total);
        seasonCountLbl.text = season == null ? "-" : completed + "/" + total;
        var fill = seasonXpBar.Q(null, "fill");
        if (fill != null)
            fill.style.width = new StyleLength(
                Length.Percent(total > 0 ? (float)completed / total * 100f : 0f));
        Coroutines.SecureStart(SeasonTimer(), ref seasonTimerCr);
        SiteSeasonInfos(season, seasonPlayer);
        PlacePrismaZone();
    }

    // === Season track ===
    private void DisplaySeasonTrack()
    {
        // Clears the track at once, then redraws it when the level list arrives; the box is
        // checked again inside the callback.
        trackBox.Clear();
        Services.GetSeasonLevels(levels =>
        {
            if (trackBox == null) return;
            trackBox.Clear();
            DisplaySiteTrack(levels);
        });
    }

    private static VisualElement GiftIcon(string cls)
    {
        // Animated gift for reward tiles: every 2.4 s a 0.5 s wiggle+scale.
        var g = UITK.L("fa " + cls, "\uf06b"); // fa-gift
        g.pickingMode = PickingMode.Ignore; // tapping the icon must hit the tile, not the label
        // Phases from unscaled time → pauses run in timeScale 0 too.
        float t0 = Time.realtimeSinceStartup - UnityEngine.Random.Range(0f, 2.4f);
        // Runs every 16 ms for as long as the label lives, setting rotate and scale directly.
        g.schedule.Execute(() => {
            float t = (Time.realtimeSinceStartup - t0) % 2.4f;
            float rot = 0f, scale = 1f;
            if (t < 0.5f) { // decaying wiggle: -14..14°, up to 14% scale
                float x = t / 0.5f;
                // At x = 0.125 the angle is 14 * sin(π/2) * 0.875 ≈ 12.3°. The (1 − x) factor
                // fades it to 0 by the end of the 0.5 s, while the scale peaks at 1.14 halfway
                // through.
                rot = 14f * Mathf.Sin(x * Mathf.PI * 4f) * (1f - x);
                scale = 1f + 0.14f * Mathf.Sin(x * Mathf.PI);
            }
            g.style.rotate = new StyleRotate(new Rotate(new Angle(rot)));
            g.style.scale = new StyleScale(new Scale(new Vector2(scale, scale)));
        }).Every(16);
        return g;
    }

    // A tier tile: level label, gift, then the obtained / locked / claim state.
    private VisualElement BuildTier(SeasonLevel level)
    {
        // Every tile carries "prem"; claimed and locked add modifiers, and a claimable tile has
        // neither.
        var tile = UITK.E("tier prem" + (level.Claimed ? " claimed" : "")
            + (!level.Available ? " locked" : ""));
        tile.Add(UITK.L("tn", T._("LV") + " " + level.ID));
        var row = UITK.E("rw");
        row.Add(GiftIcon("tier-gift"));
        if (level.Claimed) {
            var claimedRow = UITK.E("fa-title-row");
            claimedRow.Add(UITK.L("lock", T._("obtained")));
            claimedRow.Add(UITK.L("lock fa", "\uf058")); // fa-circle-check
            row.Add(claimedRow);
        } else if (!level.Available) {
            row.Add(UITK.L("lock fas", "\uf30d")); // lock
        } else {
            row.Add(UITK.L("claim", T._("Claim")));
        }
        // Only claimable tiers get the notification dot.
        if (level.Available && !level.Claimed) {
            var dot = UITK.NotifDot("dot tier-notif");
            dot.pickingMode = PickingMode.Ignore;
            row.Add(dot);
        }
        tile.Add(row);
        UITK.OnClick(tile, () => OnTierClick(level));
        return tile;
    }

    private void OnTierClick(SeasonLevel level)
    {
        // There are three paths: claimed shows the granted rewards lightly, available claims, and
        // locked lists the level's non-empty reward lines in an alert.
        if (level.Available)
        {
            if (level.Claimed)
            {
                // An obtained tier shows what was already granted.
                Services.GetSeasonLevelReward(level, (rewards, desc) =>
                {
                    Services.ShowLightRewards(rewards);
                });
                return;
            }
            Services.ClaimSeasonLevelReward(level, rewards =>
            {
                Services.ShowRewards(rewards);
                level.Claimed = true; // locally: red dot clears right away
                // After the claim, the track, the home icons and the season notification all
                // redraw.
                DisplaySeasonTrack();
                Services.RefreshHomeNotifications();
                RefreshSeasonNotification();
            });
            return;
        }
        // Locked tier: the level's reward lines.
        Services.GetSeasonLevelReward(level, (rewards, desc) =>
        {
            Services.Alert(
                T._("Season level") + " " + level.ID,
                string.Join("\n", desc.Where(s => !string.IsNullOrEmpty(s))));
        });
    }

    public void RefreshSeasonNotification()
    {
        // Redraws the track only when seasons are unlocked.
        if (SeasonsUnlocked) DisplaySeasonTrack();
    }

    private IEnumerator SeasonTimer()
    {
        // Rewrites once a second of real time. The text is blank without a season or once its end
        // has passed.
        while (this != null && gameObject.activeSelf)
        {
            if (currentMissionSeason == null || currentMissionSeason.EndTimestamp <= AcuteUtils.Timestamp)
                seasonTimerLbl.text = "";
            else
                seasonTimerLbl.text = "\uf252 "
                    + AcuteText.GetTimerTextFromTimestamp(currentMissionSeason.EndTimestamp, true, -1, true, true)
                    + " " + T._("left");
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    private bool Searching => Presenter.Searching;

    private void RefreshTabs()
    {
        // Returns early while either container is missing.
        if (scopeTabsBox == null || subCatBox == null) return;
        scopeTabsBox.Clear();
        scopeTabsBox.Add(ScopeTab(T._("Standard"), SCOPE_CLASSIC));
        if (SeasonsUnlocked)
            scopeTabsBox.Add(ScopeTab(T._("Seasonal"), SCOPE_SEASONAL));
        int scope = Scope;
        subCatBox.Clear();
        var seg = UITK.E("mseg");
        for (int i = 0; i < CATS_PER_SCOPE; i++)
        {
            int idx = i;
            // The category index picks the translation key and the active item. Scope 1, item 0
            // gives key index 3.
            int cat = scope * CATS_PER_SCOPE + i;
            var item = UITK.L(cat == curCat ? "mseg-item act" : "mseg-item",
                T._(MissionsPresenter.CategoryKeys[cat]));
            UITK.OnClick(item, () => Presenter.SelectSub(scope, idx, true));
            seg.Add(item);
        }
        subCatBox.Add(seg);
        // While searching, the scope and sub-category tabs are greyed out.
        scopeTabsBox.SetEnabled(!Searching);
        subCatBox.SetEnabled(!Searching);
    }

    private void RenderMissions()
    {
        // Clears both lists and the timer registry. The black market header is added only before
        // its first mission, so an empty black market shows nothing.
        blackMarketBox.Clear();
        missionList.Clear();
        timerLabels.Clear();
        // Nothing more is drawn until the missions are loaded.
        if (missions == null) return;
        bool headerAdded = false;
        foreach (var pM in Presenter.BlackMarket())
        {
            if (!headerAdded)
            {
                blackMarketBox.Add(BuildSecHeader("Black Market"));
                headerAdded = true;
            }
            blackMarketBox.Add(BuildMissionRow(pM));
        }
        SiteRenderMissions();
    }

    private bool PassesFilters(PlayerMission pM) => Presenter.PassesFilters(pM);

    private bool MatchesSearch(PlayerMission pM) => Presenter.MatchesSearch(pM);

    private VisualElement BuildMissionRow(PlayerMission pM) => SiteMissionRow(pM, false);

    private string GetDescriptionText(PlayerMission pM) => Presenter.DescriptionText(pM);

    private void OnMissionClick(PlayerMission pM, bool showPrizes = true) =>
        Presenter.MissionClicked(pM, showPrizes);

    private static bool HasPrizes(PlayerMission pM) => MissionsPresenter.HasPrizes(pM);

    // === Site missions block ===
    // Sticky jump bar with links to the season and classic sections, then
    // the season band, the contract, dares, toolbar and mission sections.
    private void BuildSiteBody()
    {
        // The bar ignores picks itself, so only its links receive taps.
        var jump = UITK.E("msn-jump");
        jump.AddToClassList("msn-jump--sticky");
        jump.pickingMode = PickingMode.Ignore;
        // The season link falls back to the outer season wrapper when the band element is not set.
        jump.Add(JumpLink("\uf005", T._("Season missions"), // fa-star
            () => JumpTo(siteSeasonSec ?? seasonSection)));
        jump.Add(JumpLink("\uf0ae", T._("Classic missions"), // fa-list-check
            () => JumpTo(siteClassicSec)));
        jumpSpot = UITK.E("msn-jump-spot");
        jumpSpot.pickingMode = PickingMode.Ignore;
        mainContent.Add(jumpSpot); // in-flow twin that holds the bar's place
        jumpBar = jump;

        // === Season band ===
        seasonSection = UITK.E("msn-season-wrap");
        seasonSection.Add(BuildSiteSeason());

        // "My level"/"Prisma zone" buttons above the track.
        var trackH = UITK.E("msn-track-h");
        trackH.Add(UITK.L("msn-sec-t komik", T._("Rewards")));
        var trackBtns = UITK.E("msn-track-btns");
        trackBtns.Add(UITK.Btn("msn-pill msn-mylevel", T._("My level"),
            JumpToMyLevel));
        trackBtns.Add(UITK.Btn("msn-pill", T._("Prisma zone"), JumpToPrisma));
        trackH.Add(trackBtns);
        seasonSection.Add(trackH);

        trackBox = UITK.E("track");
        trackScroll = new ScrollView(ScrollViewMode.Horizontal);
        trackScroll.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        trackScroll.verticalScrollerVisibility = ScrollerVisibility.Hidden;
        UITK.EnableDragScroll(trackScroll);
        trackScroll.Add(trackBox);
        siteTrackBg = UITK.E("msn-track-bg");
        siteTrackBg.Add(trackScroll);
        seasonSection.Add(siteTrackBg);
        mainContent.Add(seasonSection);

        contractBox = UITK.E(null);
        mainContent.Add(contractBox);
        daresBox = UITK.E("msn-dares");
        mainContent.Add(daresBox);
        mainContent.Add(BuildSiteToolbar());
        blackMarketBox = UITK.E(null);
        mainContent.Add(blackMarketBox);
        missionList = UITK.E("msn-sections");
        mainContent.Add(missionList);
        mainContent.Add(jumpBar); // AFTER the list: sections exist to land on
        // Pinning needs the page ScrollView that holds content, created in BuildSkeleton.
        PinJumpBar(ScrollOf(content));
    }

    private static ScrollView ScrollOf(VisualElement ve) =>
        ve.GetFirstAncestorOfType<ScrollView>();

    private void PinJumpBar(ScrollView page)
    {
        if (page == null) return;
        var bar = jumpBar;
        var spot = jumpSpot;
        // Pins the bar while its spot is scrolled above the viewport.
        void Accommodate()
        {
            // Waits until both the bar and the spot have a layout; before that their values are
            // NaN.
            if (bar.panel == null || float.IsNaN(bar.layout.height)
                || float.IsNaN(spot.layout.y)) return;
            var s = bar.resolvedStyle;
            // The spot keeps the bar's resting height in the flow.
            var height = bar.layout.height - s.paddingTop - s.paddingBottom + s.marginBottom;
            // A 60 px bar with 8 px padding top and bottom and a 4 px bottom margin reserves 48
            // px. The height is rewritten only when it differs by more than half a pixel.
            if (Mathf.Abs(spot.resolvedStyle.height - height) > 0.5f)
                spot.style.height = height;
            var spotNatY = spot.ChangeCoordinatesTo(page.contentContainer, Vector2.zero).y;
            // pin is how far the page has scrolled past the spot's top, less the bar's top
            // padding. With the spot at 800, 10 px padding and a scroll of 1000, pin is 210.
            var pin = Mathf.Max(0f, page.scrollOffset.y - (spotNatY - s.paddingTop));
            bar.EnableInClassList("msn-jump--stuck", pin > 0.5f);
            // Moves the bar down from its resting place by pin. The style is touched only when it
            // differs by more than a quarter pixel.
            var pinY = spot.layout.y - s.paddingTop + pin;
            if (Mathf.Abs(s.top - pinY) > 0.25f) bar.style.top = pinY;
        }
        // The pin is re-evaluated on every scroll and whenever the bar or spot changes layout.
        page.verticalScroller.valueChanged += a => Accommodate();
        bar.RegisterCallback<GeometryChangedEvent>(a => Accommodate());
        spot.RegisterCallback<GeometryChangedEvent>(a => Accommodate());
    }

    private void JumpTo(VisualElement section)
    {
        var page = ScrollOf(content);
        if (page == null || section == null || section.panel == null) return;
        // Before the first layout the viewport height is NaN, so the jump is retried on the next
        // scheduler tick.
        if (float.IsNaN(page.contentViewport.layout.height))
        {
            page.schedule.Execute(() => JumpTo(section));
            return;
        }
        // Lands the section just under the jump bar, clamped to the scrollable range. Content 3000
        // px tall in an 800 px viewport gives a maximum of 2200.
        float y = section.ChangeCoordinatesTo(page.contentContainer,
            Vector2.zero).y - jumpBar.layout.height;
        float max = Mathf.Max(0f, page.contentContainer.layout.height
            - page.contentViewport.layout.height);
        page.scrollOffset = new Vector2(page.scrollOffset.x, Mathf.Clamp(y, 0f, max));
    }

    private static VisualElement JumpLink(string glyph, string text, System.Action onClick)
    {
        var a = UITK.E("msn-jump-a");
        a.Add(UITK.L("fas msn-jump-ic", glyph));
        a.Add(UITK.L("msn-jump-t", text));
        UITK.OnClick(a, onClick);
        return a;
    }

    // === The season band: cover, lore column and level panel ===
    private VisualElement BuildSiteSeason()
    {
        // Reassigns seasonBanner and the season level label to the band's elements, so
        // DisplaySeasonInfos writes into this layout.
        siteSeasonSec = UITK.E("msn-season");
        seasonBanner = UITK.E("msn-cover");
        seasonBanner.Add(UITK.E("msn-cover-fade"));
        var top = UITK.E("msn-cover-top");
        top.Add(UITK.L("msn-caption", T._("Season pass")));
        siteCountdownHost = UITK.E("msn-clock");
        top.Add(siteCountdownHost);
        seasonBanner.Add(top);
        siteSeasonTitle = UITK.L("msn-title komik", "");
        seasonBanner.Add(siteSeasonTitle);
        siteSeasonSec.Add(seasonBanner);
        // Season card labels, kept hidden in this layout.
        seasonTitleLbl = UITK.L(null, "");
        seasonTimerLbl = UITK.L(null, "");
        seasonCountLbl = UITK.L(null, "");
        seasonXpBar = UITK.Bar(0);
        // These stay in the tree but hidden, so DisplaySeasonInfos can still write to them.
        foreach (var hidden in new VisualElement[] {
            seasonTitleLbl, seasonTimerLbl, seasonCountLbl, seasonXpBar })
        {
            hidden.style.display = DisplayStyle.None;
            siteSeasonSec.Add(hidden);
        }

        var body = UITK.E("msn-body");
        // Below 992px measured width the content band stacks.
        if (UITK.TouchFirst && !UITK.PhoneLayout)
            body.RegisterCallback<GeometryChangedEvent>(e =>
                body.EnableInClassList("msn-body--stack", e.newRect.width < 992f));
        // Left main column: the lore band.
        siteLore = UITK.E("msn-lore");
        siteLore.Add(UITK.L("msn-lore-tag komik", T._("This season")));
        siteLoreText = UITK.L("msn-lore-t", "");
        siteLore.Add(siteLoreText);
        siteLoreMore = UITK.Btn("msn-lore-more", T._("Read more"), () =>
        {
            // Read more toggles the "open" class on the lore column and swaps the button text.
            siteLoreOpen = !siteLoreOpen;
            siteLore.EnableInClassList("open", siteLoreOpen);
            siteLoreMore.text = siteLoreOpen ? T._("Read less") : T._("Read more");
        });
        siteLore.Add(siteLoreMore);
        siteLore.Add(CardLink(T._("More informations"),
            () => Presenter.ShowSeasonDetails()));
        body.Add(siteLore);

        // Right panel: level pass, gauge and the claim button.
        siteClimb = UITK.E("msn-climb");
        var pass = UITK.E("msn-pass");
        // Tapping the pass scrolls the page to the track and then the track to the player's tier.
        seasonLevelLbl = UITK.L("msn-ticket komik", "-");
        pass.Add(seasonLevelLbl);
        var passText = UITK.E("msn-pass-t");
        passText.Add(UITK.L("msn-pass-k", T._("Season level").ToUpperInvariant()));
        siteLevelLine = UITK.L("msn-pass-l komik", "");
        passText.Add(siteLevelLine);
        passText.Add(UITK.L("msn-pass-s", T._("1 mission point = 1 level")));
        pass.Add(passText);
        siteClimb.Add(pass);
        UITK.OnClick(pass, ShowMyLevelOnTrack);
        siteGauge = UITK.Bar(0);
        siteGauge.AddToClassList("msn-gauge");
        siteClimb.Add(siteGauge);
        // The claim button claims every claimable level, as the tiers' Claim all action does.
        siteClaim = UITK.Btn("btn primary msn-claim komik", T._("Get my rewards"),
            ClaimAllLevels);
        CtaSweep.Register(siteClaim);
        // Stays hidden until SiteSeasonInfos sees unclaimed rewards.
        siteClaim.style.display = DisplayStyle.None;
        siteClimb.Add(siteClaim);
        body.Add(siteClimb);

        siteSeasonSec.Add(body);
        return siteSeasonSec;
    }

    private static VisualElement CardLink(string text, System.Action onClick)
    {
        var link = UITK.E("msn-link");
        link.Add(UITK.L("msn-link-t", text));
        link.Add(UITK.L("fas msn-link-ic", "\uf061")); // fa-arrow-right
        UITK.OnClick(link, onClick);
        return link;
    }

    private void SiteSeasonInfos(MissionSeason season, SeasonPlayer sp)
    {
        // Does nothing until the band has been built.
        if (siteSeasonTitle == null) return;
        siteSeasonTitle.text = season == null ? T._("No current season") : season.Title;
        siteLoreText.text = season == null ? "" : season.Description ?? "";
        siteLore.style.display = season != null && !string.IsNullOrEmpty(season.Description)
            ? DisplayStyle.Flex : DisplayStyle.None;
        // Level 12 of 40 gives "Level 12 / 40" and a 30% gauge, and a level past the max stays at
        // 100%. Without a max, the line drops "/ max" and the gauge is empty.
        int lvl = sp != null ? sp.Level : 0;
        int max = season != null ? season.MaxLevel : 0;
        siteLevelLine.text = max > 0 ? T._("Level {0} / {1}", lvl, max)
            : T._("Level {0}", lvl);
        var fill = siteGauge.Q(null, "fill");
        if (fill != null)
            fill.style.width = new StyleLength(
                Length.Percent(max > 0 ? Mathf.Clamp01((float)lvl / max) * 100f : 0f));
        // The claim button shows only when the season player has unclaimed rewards.
        siteClaim.style.display = sp != null && sp.HasUnclaimedRewards
            ? DisplayStyle.Flex : DisplayStyle.None;
        // Countdown to the season end over the banner; re-wired every time
        // since the season can land after the first paint.
        siteCountdownHost.Clear();
        // A countdown is added only for a season that has not ended. end is captured so the
        // countdown keeps this season's end.
        if (season != null && season.EndTimestamp > AcuteUtils.Timestamp) {
            var end = season.EndTimestamp;
            siteCountdownHost.Add(UITK.Countdown(() => end - AcuteUtils.Timestamp));
        }
    }

    // === Site toolbar (search left, filters right) ===
    private VisualElement BuildSiteToolbar()
    {
        var toolbar = UITK.E("msn-toolbar");

        var searchBox = BuildSearchBox();
        searchBox.AddToClassList("msn-search");
        toolbar.Add(searchBox);

        // Status pills stay indexed by status (All, In progress, Completed)
        // and are shown as In progress, Completed, All; then the sort select.
        var tools = UITK.E("msn-tools");
        // Refills the lists RefreshFilterChips uses, so they index the pills by status value, not
        // by on-screen order.
        statusChips.Clear();
        var pills = new VisualElement[3];
        var pillLabels = new[] { T._("All"), T._("In progress"), T._("Completed") };
        for (int i = 0; i < 3; i++)
        {
            int idx = i;
            var pill = UITK.E(i == statusFilter ? "msn-pill act" : "msn-pill");
            pill.Add(UITK.L("msn-pill-t", pillLabels[i]));
            siteStatusCounts[i] = UITK.L("msn-pill-n", "");
            pill.Add(siteStatusCounts[i]);
            UITK.OnClick(pill, () => Presenter.SetStatus(idx));
            pills[i] = pill;
            statusChips.Add(pill);
        }
        // Pills are displayed as In progress, Completed, All, while pills[i] keeps status i.
        tools.Add(pills[1]);
        tools.Add(pills[2]);
        tools.Add(pills[0]);
        sortChips.Clear();
        var sortSelect = UITK.E("msn-sort");
        var sortOpts = new[] { "By date", "By progression" };
        for (int i = 0; i < 2; i++)
        {
            int idx = i;
            var opt = UITK.L(i == sortMode ? "msn-sort-o act" : "msn-sort-o",
                T._(sortOpts[i]));
            UITK.OnClick(opt, () => Presenter.SetSort(idx));
            sortChips.Add(opt);
            sortSelect.Add(opt);
        }
        tools.Add(sortSelect);
        toolbar.Add(tools);
        return toolbar;
    }

    // === Site sections: season block + classic block ===
    private void SiteRenderMissions()
    {
        // Reset here so that, while search results stand in for the sections, the Classic jump
        // link finds no target and does nothing.
        siteClassicSec = null;
        var all = Presenter.AllRegular();
        // The counts cover all regular missions regardless of filters. Ten missions with 4 done
        // read 10, 6 and 4.
        siteStatusCounts[0].text = all.Count.ToString();
        siteStatusCounts[1].text = all.Count(m => !m.IsDone).ToString();
        siteStatusCounts[2].text = all.Count(m => m.IsDone).ToString();

        // A search shows one results section, with each row's category, and skips the scoped
        // sections.
        if (Searching)
        {
            var search = SiteSection(T._("Search results"), null);
            search.Add(SiteList(Presenter.SearchResults(), showCategory: true));
            missionList.Add(search);
            return;
        }

        // The season section appears only when seasons are unlocked; inside it, the story box
        // appears only when the presenter says so.
        if (SeasonsUnlocked)
        {
            var season = SiteSection(T._("Season missions"), null);
            season.Add(SiteTabs(SCOPE_SEASONAL, new[] {
                T._("Character of the day"), T._("Story of the week"),
                T._("Season challenges") }));
            if (Presenter.ShowsStory) season.Add(SiteStory(Presenter.CurrentStory));
            season.Add(SiteList(ScopeMissions(SCOPE_SEASONAL)));
            missionList.Add(season);
        }

        int doneClassic = Presenter.DoneClassic();
        var stat = UITK.E("msn-stat");
        stat.Add(UITK.L("msn-stat-n komik", doneClassic.ToString()));
        stat.Add(UITK.L("msn-stat-t", T._("missions completed")));
        // The done count sits beside the classic title as its aside.
        siteClassicSec = SiteSection(T._("Classic missions"), stat);
        siteClassicSec.Add(SiteTabs(SCOPE_CLASSIC, new[] {
            T._("Daily"), T._("Weekly"), T._("Permanent") }));
        siteClassicSec.Add(UITK.L("msn-intro",
            T._("They do not raise your season level.")));
        siteClassicSec.Add(SiteList(ScopeMissions(SCOPE_CLASSIC)));
        missionList.Add(siteClassicSec);
    }

    private IEnumerable<PlayerMission> ScopeMissions(int scope)
    {
        return Presenter.ScopeMissions(scope);
    }

    private static VisualElement SiteSection(string title, VisualElement aside)
    {
        var section = UITK.E("msn-sec");
        var head = UITK.E("msn-sec-h");
        head.Add(UITK.L("msn-sec-t komik", title));
        if (aside != null) head.Add(aside);
        section.Add(head);
        return section;
    }

    private VisualElement SiteTabs(int scope, string[] labels)
    {
        var tabs = UITK.E("msn-tabs");
        for (int i = 0; i < CATS_PER_SCOPE; i++)
        {
            int idx = i;
            // The count badge appears only when missions are left in category scope * 3 + i;
            // seasonal tab 2 reads category 5.
            int left = Presenter.LeftIn(scope * CATS_PER_SCOPE + i);
            var tab = UITK.E(Presenter.LastSubInScope(scope) == i ? "msn-tab act" : "msn-tab");
            tab.Add(UITK.L("msn-tab-t", labels[i]));
            if (left > 0) tab.Add(UITK.L("msn-tab-n", left.ToString()));
            UITK.OnClick(tab, () => Presenter.SelectSub(scope, idx, false));
            tabs.Add(tab);
        }
        return tabs;
    }

    private VisualElement SiteList(IEnumerable<PlayerMission> list, bool showCategory = false)
    {
        var box = UITK.E("msn-list");
        foreach (var pM in list) box.Add(SiteMissionRow(pM, showCategory));
        // An empty list shows a note instead of an empty box.
        if (box.childCount == 0)
            box.Add(UITK.L("tiny t3 empty-note", T._("No mission here.")));
        return box;
    }

    private VisualElement SiteMissionRow(PlayerMission pM, bool showCategory)
    {
        var mission = pM.Mission;
        var row = UITK.E(pM.IsDone ? "msn-row done" : "msn-row");
        if (mission.IsBlackMarket()) row.AddToClassList("bm");
        // Contract tasks get their own row class and a label under the progress.
        bool isContractTask = Presenter.IsContractTask(pM);
        if (isContractTask) row.AddToClassList("kc-mrow");
        // The left border takes the rarity colour; without a rarity it keeps the stylesheet's
        // border.
        if (!string.IsNullOrEmpty(mission.Rarity))
            row.style.borderLeftColor = new StyleColor(
                RarityConfig.GetRarityColor(RarityConfig.ToRarity(mission.Rarity)));
        var icon = MissionIcon(mission.IconName);
        var ic = UITK.E("msn-ic");
        if (icon != null) ic.style.backgroundImage = new StyleBackground(icon);
        row.Add(ic);
        var body = UITK.E("msn-row-t");
        body.Add(UITK.L("msn-name komik", mission.Name));
        body.Add(UITK.RichText("msn-desc", GetDescriptionText(pM), 14));
        if (!pM.IsDone)
        {
            var prog = UITK.E("mprog-row");
            // The bar fills the player's quantity over the mission's goal; a goal of 0 gives an
            // empty bar.
            prog.Add(UITK.Bar(mission.Quantity > 0 ? (float)pM.Quantity / mission.Quantity : 0f));
            prog.Add(UITK.L("mprog", pM.Quantity + " / " + mission.Quantity));
            body.Add(prog);
        }
        if (isContractTask)
            body.Add(UITK.L("kc-mrow-lbl", T._("Reward in Kate's box")));
        row.Add(body);
        var side = UITK.E("msn-side");
        // Points show as "+n lv.", styled "double" when above 1.
        if (mission.Points > 0)
            side.Add(UITK.L(mission.Points > 1 ? "msn-points komik double" : "msn-points komik",
                T._("+{0} lv.", mission.Points)));
        if (HasPrizes(pM)) side.Add(UITK.L("fas msn-gift", "\uf06b"));
        // The countdown shows only for unfinished missions whose end is still ahead.
        if (mission.DateEnd > AcuteUtils.Timestamp && !pM.IsDone)
        {
            var end = mission.DateEnd;
            side.Add(UITK.Countdown(() => end - AcuteUtils.Timestamp,
                true, "msn-time"));
        }
        if (showCategory) side.Add(UITK.L("msn-cat", CategoryName(mission.CategoryID)));
        if (pM.IsDone) side.Add(UITK.L("fa msn-check", "\uf058"));
        row.Add(side);
        UITK.OnClick(row, () => OnMissionClick(pM, false));
        return row;
    }

    private string CategoryName(int categoryID)
    {
        // An empty key gives an empty name without a translation lookup.
        var key = MissionsPresenter.CategoryKey(categoryID);
        return key.Length == 0 ? "" : T._(key);
    }

    private static Sprite MissionIcon(string iconName)
    {
        // Loads from Resources under Missions/. If that misses, a name starting with "ld" and
        // longer than two characters retries without those letters, so "ldfoo" loads
        // "Missions/foo".
        if (string.IsNullOrEmpty(iconName)) return null;
        var sprite = Resources.Load<Sprite>("Missions/" + iconName);
        if (sprite == null && iconName.StartsWith("ld", System.StringComparison.Ordinal) && iconName.Length > 2)
            sprite = Resources.Load<Sprite>("Missions/" + iconName.Substring(2));
        return sprite;
    }

    // === Weekly stories: a week selector over the selected week's comic
    // (story weeks) or mission chain (other weeks) ===
    private VisualElement SiteStory(MissionStory story)
    {
        var box = UITK.E("msn-story");
        var weeks = UITK.E("msn-weeks");
        // One tile per story. The selected tile is the one that is the same object as story.
        foreach (var s in Presenter.Stories)
        {
            var week = UITK.E(s == story ? "msn-week act" : "msn-week");
            var top = UITK.E("msn-week-top");
            top.Add(UITK.L("msn-week-t komik", s.Week));
            if (Presenter.IsNewWeek(s)) top.Add(UITK.L("msn-week-new", T._("New!")));
            week.Add(top);
            var dots = UITK.E("msn-week-dots");
            // Week dots count every step except bonus ones.
            foreach (var step in s.Steps.Where(x => x.Role != "bonus"))
                dots.Add(UITK.E(step.Done ? "msn-week-dot done" : "msn-week-dot"));
            week.Add(dots);
            week.Add(UITK.L("msn-week-n", s.Done + " / " + s.Counted));
            int id = s.Id;
            UITK.OnClick(week, () => Presenter.SelectStory(id));
            weeks.Add(week);
        }
        box.Add(weeks);
        // Story weeks get the comic, and other weeks the unlock chain.
        box.Add(story.IsStory ? StoryComic(story) : StoryChain(story));
        return box;
    }

    // Comic: one panel per story line, then the secret character and the
    // bonus steps.
    private VisualElement StoryComic(MissionStory story)
    {
        var comic = UITK.E("msn-comic");
        // Only "line" steps become numbered panels.
        var lines = story.Steps.Where(s => s.Role == "line").ToList();
        for (int i = 0; i < lines.Count; i++)
        {
            var step = lines[i];
            var panel = UITK.E(step.Done ? "msn-panel revealed" : "msn-panel");
            panel.Add(UITK.L("msn-panel-n komik", (i + 1) + " / " + lines.Count));
            panel.Add(UITK.L(step.Done ? "msn-bubble komik" : "msn-bubble off komik",
                step.Done ? step.Line : T._("Complete the mission to read on")));
            // Locked panels get the previous panel's number as their unlock hint, so panel 3 of 4
            // prints "Unlocks after 2 / 4".
            if (step.Done) panel.Add(UITK.L("msn-stamp komik", T._("Revealed!")));
            else StepTodo(panel, step, i + " / " + lines.Count);
            if (step.Done) StepClick(panel, step);
            comic.Add(panel);
        }

        // Only the first secret step is drawn.
        var secret = story.Steps.FirstOrDefault(s => s.Role == "secret");
        if (secret != null)
        {
            var panel = UITK.E("msn-panel msn-panel-secret");
            bool hasPicture = !string.IsNullOrEmpty(secret.SecretPicture);
            var pic = UITK.E(hasPicture ? "msn-secret-pic revealed" : "msn-secret-pic");
            if (!hasPicture) pic.Add(UITK.L("msn-secret-q komik", "?"));
            else UITK.LoadRemote(secret.SecretPicture, pic, null, false, null);
            panel.Add(pic);
            var text = UITK.E("msn-secret-t");
            text.Add(UITK.L("msn-secret-h komik", T._("The secret character")));
            // The default teaser shows only while the secret is not done and has no description.
            text.Add(UITK.L("msn-step-todo", !secret.Done && string.IsNullOrEmpty(secret.Description)
                ? T._("Who hides behind these bubbles? Reveal them all to find out, then win a round with them.")
                : secret.Description ?? ""));
            // The progress bar shows while the secret is unlocked and unfinished; any unlocked
            // secret opens its mission on tap.
            if (secret.Unlocked && !secret.Done) text.Add(StoryBar(secret));
            panel.Add(text);
            if (secret.Unlocked) StepClick(panel, secret);
            comic.Add(panel);
        }

        // Bonus panels show their task and progress only once unlocked; otherwise they point at
        // the secret character.
        foreach (var bonus in story.Steps.Where(s => s.Role == "bonus"))
        {
            var panel = UITK.E(bonus.Done ? "msn-panel msn-panel-bonus revealed" : "msn-panel msn-panel-bonus");
            panel.Add(UITK.L("msn-bonus komik", T._("Bonus")));
            if (bonus.Unlocked)
            {
                panel.Add(UITK.L("msn-step-todo", bonus.Description ?? ""));
                panel.Add(StoryBar(bonus));
                StepClick(panel, bonus);
            }
            else
            {
                panel.Add(UITK.L("msn-step-todo",
                    T._("Unlocks after {0}", T._("The secret character"))));
            }
            comic.Add(panel);
        }
        return comic;
    }

    // Weeks without a story: their missions unlock one after the other.
    private VisualElement StoryChain(MissionStory story)
    {
        var wrap = UITK.E("msn-chain-wrap");
        wrap.Add(UITK.L("msn-intro", T._("No story this week: its missions unlock one after the other.")));
        var chain = UITK.E("msn-chain");
        int count = story.Steps.Count;
        for (int i = 0; i < count; i++)
        {
            var step = story.Steps[i];
            bool current = step.Unlocked && !step.Done;
            // Bonus styling covers bonus steps, and also the last step when there are more than
            // five; with six steps, the sixth is styled as bonus.
            bool bonus = step.Role == "bonus" || i == count - 1 && count > 5;
            var node = UITK.E("msn-chain-step" + (step.Done ? " done" : "")
                + (current ? " cur" : "") + (bonus ? " bonus" : ""));
            node.Add(UITK.L("msn-chain-n komik", (i + 1) + " / " + count));
            // The locked text names the previous step's number, i / count, so step 3 of 5 reads
            // "Unlocks after 2 / 5".
            node.Add(UITK.L("msn-chain-s", step.Done ? T._("Done!")
                : current ? T._("In progress")
                : T._("Unlocks after {0}", i + " / " + count)));
            if (current)
            {
                node.Add(UITK.L("msn-step-todo", step.Description ?? ""));
                node.Add(StoryBar(step));
            }
            // Only unlocked steps open their mission on tap.
            if (step.Unlocked) StepClick(node, step);
            chain.Add(node);
        }
        wrap.Add(chain);
        return wrap;
    }

    private static void StepTodo(VisualElement panel, MissionStoryStep st, string previous)
    {
        if (!st.Unlocked)
        {
            panel.Add(UITK.L("msn-step-todo", T._("Unlocks after {0}", previous)));
            return;
        }
        panel.Add(UITK.L("msn-step-todo", st.Description ?? ""));
        panel.Add(StoryBar(st));
    }

    private static VisualElement StoryBar(MissionStoryStep st)
    {
        // A done step shows "Done!" instead of numbers, and a goal of 0 empties the bar.
        var prog = UITK.E("mprog-row");
        prog.Add(UITK.Bar(st.Goal > 0 ? (float)st.Quantity / st.Goal : 0f));
        prog.Add(UITK.L("mprog", st.Done ? T._("Done!") : st.Quantity + " / " + st.Goal));
        return prog;
    }

    private void StepClick(VisualElement ve, MissionStoryStep st)
    {
        // The mission is looked up at tap time, so a step whose mission is not in the loaded list
        // makes the tap do nothing.
        int id = st.Id;
        UITK.OnClick(ve, () =>
        {
            var pM = Presenter.MissionByID(id);
            if (pM != null) OnMissionClick(pM, false);
        });
    }

    // === Site reward track: one tile per level, rewards fetched lazily
    // around the player's level and whatever scrolls into view ===
    private void DisplaySiteTrack(List<SeasonLevel> levels)
    {
        // Without a season the key is 0, so switching between no season and a season also clears
        // the caches.
        int seasonKey = currentMissionSeason != null ? currentMissionSeason.EndTimestamp : 0;
        if (seasonKey != levelDescsSeason)
        {
            levelDescs.Clear();
            levelRewards.Clear();
            levelDescsSeason = seasonKey;
        }
        // Resets the request bookkeeping so the new tiles are queued afresh; the static caches
        // keep the answers already received.
        siteLevels = levels;
        siteTiers.Clear();
        descQueue.Clear();
        descAsked.Clear();
        trackBox.Clear();
        sitePrisma = null;
        trackBox.AddToClassList("stack");

        int focus = -1;
        int firstLocked = -1;
        // Builds the tiles and picks the focus: the last available unclaimed level, else the first
        // locked one, else the first. With 1 claimed, 2 and 3 claimable and 4 locked, the focus is
        // level 3.
        for (int i = 0; i < levels.Count; i++)
        {
            var level = levels[i];
            var tier = SiteTier(level);
            siteTiers[level.ID] = tier;
            trackBox.Add(tier);
            if (level.Available && !level.Claimed) focus = i;
            else if (!level.Available && firstLocked < 0) firstLocked = i;
        }
        // The marker is placed only after all tiles exist.
        PlacePrismaZone();
        if (focus < 0) focus = firstLocked < 0 ? 0 : firstLocked;
        RequestDescsAround(focus);

        if (!trackScrollHooked && trackScroll != null)
        {
            trackScrollHooked = true;
            trackScroll.horizontalScroller.valueChanged += _ => RequestVisibleDescs();
        }
        // Scrolls to the focused tile once, deferred through UITK.Once on the track box.
        if (focus < levels.Count && siteTiers.TryGetValue(levels[focus].ID, out var target) && trackScroll != null)
            UITK.Once(trackBox, () => UITK.SafeScrollTo(trackScroll, target), 32);
    }

    private void JumpToMyLevel()
    {
        // Without a drawn track, reloads the levels instead of scrolling.
        if (siteLevels == null || siteLevels.Count == 0 || trackScroll == null)
        {
            DisplaySeasonTrack();
            return;
        }
        int focus = -1;
        int firstLocked = -1;
        // Uses the same focus rule as DisplaySiteTrack.
        for (int i = 0; i < siteLevels.Count; i++)
        {
            if (siteLevels[i].Available && !siteLevels[i].Claimed) focus = i;
            else if (!siteLevels[i].Available && firstLocked < 0) firstLocked = i;
        }
        if (focus < 0) focus = firstLocked < 0 ? 0 : firstLocked;
        if (!siteTiers.TryGetValue(siteLevels[focus].ID, out var tier)) return;
        // Stops any drag momentum before scrolling, keeps the vertical offset at 0, then queues
        // rewards for the tiles now visible.
        UITK.StopDragScroll(trackScroll);
        UITK.SafeScrollTo(trackScroll, tier);
        trackScroll.scrollOffset = new Vector2(trackScroll.scrollOffset.x, 0f);
        RequestVisibleDescs();
    }

    // The Prisma zone marker sits before the first level past the free ones.
    private void PlacePrismaZone()
    {
        // Needs a positive free level count, no marker yet, and the first paid tile inside this
        // track box. With 10 free levels, it goes before level 11's tile.
        int maxFree = currentMissionSeason != null ? currentMissionSeason.MaxFreeLevel : 0;
        if (sitePrisma != null || maxFree <= 0 || trackBox == null) return;
        if (!siteTiers.TryGetValue(maxFree + 1, out var firstPaid) || firstPaid.parent != trackBox) return;
        trackBox.Insert(trackBox.IndexOf(firstPaid), sitePrisma = PrismaZone());
    }

    private void JumpToPrisma()
    {
        if (sitePrisma == null || trackScroll == null) return;
        UITK.StopDragScroll(trackScroll);
        UITK.SafeScrollTo(trackScroll, sitePrisma);
        trackScroll.scrollOffset = new Vector2(trackScroll.scrollOffset.x, 0f);
        RequestVisibleDescs();
    }

    private void ShowMyLevelOnTrack()
    {
        // Brings the track into the page view first, then scrolls the track itself.
        var page = ScrollOf(content);
        if (page != null && siteTrackBg != null) UITK.SafeScrollTo(page, siteTrackBg);
        JumpToMyLevel();
    }

    private static VisualElement PrismaZone()
    {
        var zone = UITK.E("stier-prisma");
        var tex = PrismaGradient();
        if (tex != null) zone.style.backgroundImage = new StyleBackground(tex);
        var label = UITK.L("stier-prisma-t komik", T._("Prisma zone").ToUpperInvariant());
        label.pickingMode = PickingMode.Ignore;
        zone.Add(label);
        return zone;
    }

    static Texture2D PrismaGradient()
    {
        // The gradient is built only once, then reused.
        if (prismaTex != null) return prismaTex;
        var stops = new Color[] {
            new Color(1f, 0.35f, 0.80f), // fuchsia
            new Color(0.65f, 0.40f, 1f), // violet
            new Color(0.35f, 0.60f, 1f), // blue
            new Color(0.30f, 0.95f, 0.95f), // cyan
            new Color(0.45f, 1f, 0.55f), // green
            new Color(1f, 0.95f, 0.40f), // yellow
            new Color(1f, 0.60f, 0.35f), // orange
        };
        var h = 64;
        prismaTex = new Texture2D(1, h, TextureFormat.RGBA32, false);
        prismaTex.wrapMode = TextureWrapMode.Clamp;
        prismaTex.filterMode = FilterMode.Bilinear;
        for (var i = 0; i < h; i++) {
            // pos maps each row to the stops: row 0 gives 6, the last colour, and row 63 gives 0,
            // the first. Row 32 gives about 2.95, a blend of stops 2 and 3.
            var pos = (1f - (float)i / (h - 1)) * (stops.Length - 1);
            // j is capped at 5, so row 0 lerps between the last two stops with t = 1 rather than
            // reading past the array.
            var j = Mathf.Min(stops.Length - 2, (int)pos);
            prismaTex.SetPixel(0, i, Color.Lerp(stops[j], stops[j + 1], pos - j));
        }
        // Apply uploads the pixels, and makeNoLongerReadable drops the CPU copy, so the texture
        // cannot be written again.
        prismaTex.Apply(false, true);
        return prismaTex;
    }

    private VisualElement SiteTier(SeasonLevel level)
    {
        // Tiles are claimed, locked or ready; only ready tiles get the notification dot.
        var tier = UITK.E("stier" + (level.Claimed ? " claimed" : !level.Available ? " locked" : " ready"));
        var art = UITK.E("stier-art");
        // The art shows an ellipsis until FillTier receives the level's rewards.
        art.Add(UITK.L("stier-wait", "…"));
        tier.Add(art);
        if (level.Claimed)
            tier.Add(UITK.L("fas stier-ok", "\uf00c")); // check
        else if (!level.Available)
            tier.Add(UITK.L("fas stier-lock", "\uf023")); // lock
        else
        {
            var dot = UITK.NotifDot("dot stier-notif");
            dot.pickingMode = PickingMode.Ignore;
            tier.Add(dot);
        }
        tier.Add(UITK.L("stier-n komik", level.ID.ToString()));
        UITK.MakeNavigable(tier);
        UITK.OnClick(tier, () => SiteTierClick(level));
        siteTiers[level.ID] = tier;
        // Levels cached from an earlier draw are filled at once, without a fetch.
        if (levelDescs.ContainsKey(level.ID) || levelRewards.ContainsKey(level.ID))
            FillTier(level.ID);
        return tier;
    }

    private void RequestDescsAround(int index)
    {
        if (siteLevels == null) return;
        // The window runs from index − 10 to index + 9, clamped to the list; focus 3 in 50 levels
        // queues indexes 0 to 12.
        int end = Mathf.Min(siteLevels.Count, index + TrackDescAround);
        for (int i = Mathf.Max(0, index - TrackDescAround); i < end; i++)
            QueueDesc(siteLevels[i].ID);
        PumpDescs();
    }

    private void RequestVisibleDescs()
    {
        if (trackScroll == null || siteLevels == null) return;
        float left = trackScroll.scrollOffset.x;
        float right = left + trackScroll.layout.width;
        foreach (var pair in siteTiers)
        {
            // The visible range is widened by 200 px on each side, so tiles just off screen are
            // fetched ahead of the scroll.
            var rect = pair.Value.layout;
            if (rect.xMax >= left - 200f && rect.xMin <= right + 200f)
                QueueDesc(pair.Key);
        }
        PumpDescs();
    }

    private void QueueDesc(int id)
    {
        // Skips ids already answered or already asked; HashSet.Add returns false for a duplicate.
        if (levelDescs.ContainsKey(id) || levelRewards.ContainsKey(id) || !descAsked.Add(id)) return;
        descQueue.Enqueue(id);
    }

    private void PumpDescs()
    {
        // Starts fetches while under the cap. Each answer pumps again, so the queue drains three
        // at a time.
        while (descInFlight < TrackDescConcurrency && descQueue.Count > 0)
        {
            int id = descQueue.Dequeue();
            var level = siteLevels != null ? siteLevels.Find(l => l.ID == id) : null;
            // An id no longer in the current level list is dropped without taking a slot.
            if (level == null) continue;
            descInFlight++;
            Services.GetSeasonLevelReward(level, (rewards, desc) =>
            {
                // The answer frees its slot and is cached even if the view is gone. Null lists
                // become empty ones, so the id still counts as answered; tiles are filled only
                // while the view lives.
                descInFlight--;
                levelRewards[id] = rewards ?? new List<Reward>();
                levelDescs[id] = (desc ?? new List<string>()).Where(s => !string.IsNullOrEmpty(s)).ToList();
                if (this != null && trackBox != null)
                {
                    FillTier(id);
                    PumpDescs();
                }
            });
        }
    }

    private void FillTier(int id)
    {
        // Does nothing for a level without a tile or whose tile has no art box.
        if (!siteTiers.TryGetValue(id, out var tier)) return;
        var art = tier.Q(null, "stier-art");
        if (art == null) return;
        art.Clear();
        var prize = PrizeOf(id, out string name, out bool face);
        art.Add(prize);
        tier.EnableInClassList("wide", face);
        // The previous name label is removed first, so refilling a tile never shows two names.
        tier.Q<Label>(null, "stier-name")?.RemoveFromHierarchy();
        if (!string.IsNullOrEmpty(name))
        {
            var label = UITK.L("stier-name komik", name.ToUpperInvariant());
            label.pickingMode = PickingMode.Ignore;
            art.Add(label);
        }
    }

    // A tier's art: the card it gives, a currency icon, a card back, or
    // the gift as fallback.
    private VisualElement PrizeOf(int id, out string name, out bool face)
    {
        name = null;
        face = false;
        // Only the first reward decides the art: a card, then a currency.
        if (levelRewards.TryGetValue(id, out var rewards) && rewards.Count > 0)
        {
            var rewardCard = rewards[0].Card;
            if (rewardCard != null)
            {
                // Prefers the player's collection copy of the card, and falls back to the reward's
                // card.
                Card card = MissionsSvc.TryCollectionCard(rewardCard.ID, out var owned) ? owned : rewardCard;
                name = card.Name;
                face = true;
                return UITK.CardThumb(card, rewardCard.Level, "stier-card", false);
            }
            string type = (rewards[0].Type ?? "").ToLowerInvariant();
            if (CurrencyIcons.Contains(type))
                return RewardAnim.Element(type, rewards[0].Value, "stier-cur-anim", false)
                    ?? UITK.RichText("stier-cur", "<sprite name=" + type + ">", 40);
        }
        // The fallback reads the second stored description line, skipping the first; with no
        // cached lines the text is empty.
        string line = (levelDescs.TryGetValue(id, out var descs) ? descs.Skip(1).FirstOrDefault() : null) ?? "";
        var cards = CharRx.Matches(line);
        // A single card id that is in the collection shows as a level-1 card thumbnail named after
        // the card.
        if (cards.Count == 1 && int.TryParse(cards[0].Groups[1].Value, out int cardId)
            && MissionsSvc.TryCollectionCard(cardId, out var found))
        {
            name = found.Name;
            face = true;
            return UITK.CardThumb(found, 1, "stier-card", false);
        }
        // Several card ids show a blank card back.
        if (cards.Count > 1) return RewardsPreview.CardBack(System.Array.Empty<string>());
        // A sprite tag naming a currency shows that currency; any other sprite name shows a card
        // back with that icon. Otherwise the art falls back to the animated gift.
        var icon = IconRx.Match(line);
        if (icon.Success)
        {
            string iconName = icon.Groups[1].Value;
            if (CurrencyIcons.Contains(iconName))
                return RewardAnim.Element(iconName, 0d, "stier-cur-anim", false)
                    ?? UITK.RichText("stier-cur", "<sprite name=" + iconName + ">", 40);
            return RewardsPreview.CardBack(new[] { iconName });
        }
        return GiftIcon("stier-gift");
    }

    // A tier opens the preview of its prizes, with "Claim all" when any
    // level is claimable.
    private void SiteTierClick(SeasonLevel level)
    {
        int id = level.ID;

        void ShowPrizes()
        {
            var prizes = new List<RewardsPreview.Prize>();
            if (levelRewards.TryGetValue(id, out var rewards) && rewards.Count > 0)
            {
                foreach (var reward in rewards)
                {
                    // A reward card is drawn from the collection copy when there is one; rewards
                    // without a card are drawn as a currency or a blank back.
                    Card card = reward.Card != null && MissionsSvc.TryCollectionCard(reward.Card.ID, out var owned)
                        ? owned : reward.Card;
                    string type = (reward.Type ?? "").ToLowerInvariant();
                    VisualElement visual;
                    if (card != null)
                        visual = UITK.CardThumb(card, reward.Card.Level, "rwp-card", false);
                    else if (CurrencyIcons.Contains(type))
                        visual = RewardAnim.Element(type, reward.Value, "rwp-cur-anim", true)
                            ?? UITK.RichText("rwp-cur", "<sprite name=" + type + ">", 56);
                    else
                        visual = RewardsPreview.CardBack(System.Array.Empty<string>());
                    prizes.Add(new RewardsPreview.Prize
                    {
                        Visual = visual,
                        Label = card != null ? card.Name : AcuteText.GetCleanNumber(reward.Value),
                        Komik = card == null,
                    });
                }
            }
            else if (levelDescs.TryGetValue(id, out var lines))
            {
                foreach (var line in lines.Skip(1))
                    prizes.Add(RewardsPreview.FromServerLine(line));
            }
            // Claimable counts every level available and unclaimed. Claim all is offered only when
            // that is above zero, with the number in its label.
            int claimable = siteLevels != null ? siteLevels.Count(l => l.Available && !l.Claimed) : 0;
            string sub = level.Claimed ? T._("Already claimed")
                : level.Available ? T._("Unlocked: claim it now")
                : T._("Unlocked at season level {0}", id);
            RewardsPreview.Show(T._("Season level") + " " + id, sub, prizes,
                claimable > 0 ? T._("Claim all ({0})", claimable) : null,
                claimable > 0 ? new System.Action(ClaimAllLevels) : null, null, null);
        }

        // Cached levels open the preview at once; otherwise the rewards are fetched, cached, drawn
        // on the tile and then shown.
        if (levelDescs.ContainsKey(id) || levelRewards.ContainsKey(id))
        {
            ShowPrizes();
            return;
        }
        Services.GetSeasonLevelReward(level, (rewards, desc) =>
        {
            levelRewards[id] = rewards ?? new List<Reward>();
            levelDescs[id] = (desc ?? new List<string>()).Where(s => !string.IsNullOrEmpty(s)).ToList();
            FillTier(id);
            ShowPrizes();
        });
    }

    // Claims every claimable level, batch after batch, then shows all the
    // rewards at once.
    private void ClaimAllLevels()
    {
        // Does nothing before the track has loaded its levels.
        if (siteLevels == null) return;
        var all = new List<Reward>();

        // Done shows every collected reward in one view and then redraws the track and the
        // notifications.
        void Done()
        {
            if (all.Count > 0) Services.ShowRewards(all);
            DisplaySeasonTrack();
            Services.RefreshHomeNotifications();
            RefreshSeasonNotification();
        }

        void ClaimBatch()
        {
            Services.ClaimAllSeasonLevels((levels, rewards, remaining) =>
            {
                // Marks the returned ids claimed locally and drops their cached rewards, so the
                // redrawn tiles fetch fresh data.
                foreach (int id in levels)
                {
                    var level = siteLevels.FirstOrDefault(l => l.ID == id);
                    if (level != null) level.Claimed = true;
                    levelRewards.Remove(id);
                    levelDescs.Remove(id);
                }
                all.AddRange(rewards);
                // Another batch follows only while the server reports more and this batch claimed
                // something. A failure calls Done with the rewards gathered so far.
                if (remaining > 0 && levels.Count > 0)
                {
                    ClaimBatch();
                    return;
                }
                Done();
            }, Done);
        }

        ClaimBatch();
    }
}
