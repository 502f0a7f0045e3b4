/*
 * Onboarding events from ScreenView, Tap, Dock and VisaMilestone go through Log into one static
 * in-memory buffer, and Log drops them outside the onboarding window unless told to ignore it.
 * Flush sends up to two hundred events per call, together with session, install and device fields.
 * It runs when twelve events are buffered, when onboarding is marked complete, when a milestone
 * arrives after the window has closed, and from the pause, focus and quit hooks of
 * TelemetryLifecycle. While ServerMng has no access token, nothing is sent and the events stay
 * buffered. Flags in SaveHandler stop first-open, milestones and the end of onboarding from
 * repeating on later launches.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Onboarding analytics : screen views, taps and visa milestones are buffered
/// and sent to the server in batches through the "telemetry.log" call, only
/// while an access token is set.
///
/// The device is identified by a pseudonymous install id kept in SaveHandler.
/// </summary>
public static class Telemetry
{
	/// <summary>Screen names logged by ScreenView.</summary>
	public static class Screen
	{
		public const string AppFirstOpen = "app_first_open";
		public const string FirstLoading = "first_loading";
		public const string IntroView = "intro_view";
		public const string LoginChoice = "login_choice";
		public const string LoginBlocked = "login_blocked";
		public const string TosPopup = "tos_popup";
		public const string PrivacyPopup = "privacy_popup";
		public const string WebLoginReturn = "web_login_return";
		public const string OrientationPrompt = "orientation_prompt";
		public const string PushPermissionPrompt = "push_permission_prompt";
		public const string MainMenu = "main_menu";
		public const string CCPassView = "ccpass_view";
		public const string KateDialog = "kate_dialog";
		public const string SpotlightShown = "spotlight_shown";
		public const string PlayView = "play_view";
		public const string RoomView = "room_view";
		public const string CollectionView = "collection_view";
		public const string MarketView = "market_view";
		public const string MissionsView = "missions_view";
		public const string ShopView = "shop_view";
		public const string CommunityView = "community_view";
		public const string EventsView = "events_view";
		public const string RiftView = "rift_view";
		public const string TutorialIntro = "tutorial_intro";
		public const string TutorialBasics = "tutorial_basics";
		public const string TrainingLoading = "training_loading";
		public const string Prefight = "prefight";
		public const string CombatStart = "combat_start";
		public const string CombatForfeit = "combat_forfeit";
		public const string CombatResult = "combat_result";
		public const string DeckEditor = "deck_editor";
		public const string DeckInvalid = "deck_invalid";
		public const string ShopPackInfo = "shop_pack_info";
		public const string PurchaseCancelled = "purchase_cancelled";
		public const string PurchaseFailed = "purchase_failed";
		public const string PackOpening = "pack_opening";
		public const string PackRevealed = "pack_revealed";
		public const string EvoScreen = "evo_screen";
		public const string EvoBlockedClintz = "evo_blocked_clintz";
		public const string LevelUp = "level_up";
		public const string FeatureUnlocked = "feature_unlocked";
		public const string MarketCardInfo = "market_card_info";
		public const string MarketInsufficientClintz = "market_insufficient_clintz";
		public const string SeasonView = "season_view";
		public const string ClanPopup = "clan_popup";
		public const string LeaderObtained = "leader_obtained";
		public const string PasswordPrompt = "password_prompt";
		public const string PasswordError = "password_error";
		public const string PseudoPrompt = "pseudo_prompt";
		public const string PseudoRejected = "pseudo_rejected";
		public const string AccountFinalizePrompt = "account_finalize_prompt";
		public const string EmailError = "email_error";
		public const string ErrorShown = "error_shown";
		public const string ConnectionLost = "connection_lost";
		public const string SessionResume = "session_resume";
	}

	public static class TapName
	{
		public const string NewPlayer = "new_player";
		public const string WebLogin = "web_login";
		public const string WebLoginCancel = "web_login_cancel";
		public const string OrientationConfirm = "orientation_confirm";
		public const string PushPermissionResult = "push_permission_result";
		public const string Play = "play";
		public const string CCPassTask = "ccpass_task";
		public const string KateNext = "kate_next";
		public const string KateSkip = "kate_skip";
		public const string SpotlightFollowed = "spotlight_followed";
		public const string NpcSelected = "npc_selected";
		public const string CardPlayed = "card_played";
		public const string PillzBet = "pillz_bet";
		public const string RoundConfirm = "round_confirm";
		public const string DeckNew = "deck_new";
		public const string DeckSave = "deck_save";
		public const string AutoDeck = "auto_deck";
		public const string CardAdded = "card_added";
		public const string CardRemoved = "card_removed";
		public const string Evolve = "evolve";
		public const string BuyStarter = "buy_starter";
		public const string PurchaseFlowStart = "purchase_flow_start";
		public const string MissionClaim = "mission_claim";
		public const string MarketSearch = "market_search";
		public const string MarketBuy = "market_buy";
		public const string PasswordSubmit = "password_submit";
		public const string PseudoSubmit = "pseudo_submit";
		public const string EmailSubmit = "email_submit";
	}

	/// <summary>
	/// Visa card milestones, derived from task completions (see MilestoneForTask).
	/// </summary>
	public static class Visa
	{
		public const string Registration = "registration";
		public const string FirstTutos = "first_tutos";
		public const string Deckbuilding = "deckbuilding";
		public const string Training = "training";
		public const string Grade = "grade";
		public const string Evo = "evo";
		public const string Dojo = "dojo";
		public const string Missions = "missions";
		public const string PublicMarket = "public_market";
		public const string Seasoning = "seasoning";
		public const string ClanLeader = "clan_leader";
		public const string Password = "password";
		public const string Pseudo = "pseudo";
		public const string AccountFinalized = "account_finalized";
	}

	/// <summary>
	/// Visa milestone reached by completing the given task, or null if the task is not a milestone.
	/// </summary>
	public static string MilestoneForTask(int taskID)
	{
		// Only the fourteen IDs listed map to a milestone, and they are not in numeric order; any
		// other ID, such as 7, returns null.
		switch (taskID)
		{
			case 1: return Visa.Registration;
			case 2: return Visa.FirstTutos;
			case 4: return Visa.Deckbuilding;
			case 5: return Visa.Training;
			case 10: return Visa.Grade;
			case 3: return Visa.Evo;
			case 8: return Visa.Dojo;
			case 6: return Visa.Missions;
			case 9: return Visa.PublicMarket;
			case 11: return Visa.Seasoning;
			case 41: return Visa.ClanLeader;
			case 83: return Visa.Password;
			case 12: return Visa.Pseudo;
			case 13: return Visa.AccountFinalized;
			default: return null;
		}
	}

	/// <summary>
	/// Log calls Flush as soon as the buffer reaches this count, so the twelfth buffered event
	/// triggers a send.
	/// </summary>
	private const int FLUSH_AT = 12;
	/// <summary>
	/// Limits both the buffer size, enforced in Log, and the number of events put into one
	/// telemetry.log call.
	/// </summary>
	private const int MAX_BATCH = 200;
	/// <summary>
	/// Fourteen days in seconds, 14 × 24 × 3600 = 1,209,600, which OnboardingActive compares with
	/// the time since registration.
	/// </summary>
	private const long SAFETY_CAP_SECONDS = 14 * 24 * 3600;
	/// <summary>
	/// Context strings are cut to this many characters; device model and OS strings are cut to
	/// MAX_DEVICE.
	/// </summary>
	private const int MAX_CONTEXT = 255;
	private const int MAX_DEVICE = 64;

	private const string INSTALL_ID_KEY = "TELEMETRY_INSTALL_ID";

	/// <summary>
	/// Starts true on every launch; OnboardingActive and MarkOnboardingComplete turn it off, and
	/// nothing in this class turns it back on.
	/// </summary>
	private static bool active = true;
	private static string clientSession;
	private static string installId;
	private static DateTime sessionStartUtc;
	/// <summary>
	/// A counter for the whole process, so events carry increasing numbers across batches, starting
	/// at 1.
	/// </summary>
	private static int seq;
	/// <summary>
	/// The last name/context key seen by ScreenView, used to skip an immediate repeat of the same
	/// screen.
	/// </summary>
	private static string currentScreen;

	private static string Session
	{
		// Created on first use as a 32-hex-digit GUID, with the start time taken at the same
		// moment, so elapsed values count from the first event or flush of this process.
		get
		{
			if (string.IsNullOrEmpty(clientSession))
			{
				clientSession = Guid.NewGuid().ToString("N");
				sessionStartUtc = DateTime.UtcNow;
			}
			return clientSession;
		}
	}

	private static string InstallId
	{
		// Read from SaveHandler once and then cached; if nothing is saved, a new GUID is generated
		// and stored, so later launches reuse it.
		get
		{
			if (string.IsNullOrEmpty(installId))
			{
				installId = SaveHandler.GetValue<string>(INSTALL_ID_KEY);
				if (string.IsNullOrEmpty(installId))
				{
					installId = Guid.NewGuid().ToString("N");
					SaveHandler.SetValue(INSTALL_ID_KEY, installId);
				}
			}
			return installId;
		}
	}

	public static void ScreenView(string name, string context = null)
	{
		// The control character keeps apart pairs that would otherwise join into the same text,
		// such as name "ab" with context "c" and name "a" with context "bc".
		string key = name + "\u0001" + context;
		// currentScreen is updated even when Log then drops the event for being outside the
		// window.
		if (key.Equals(currentScreen)) return;
		currentScreen = key;
		Log("screen_view", name, context);
	}

	public static void Tap(string name, string context = null)
	{
		Log("tap", name, context);
	}

	public static void Dock(string entry)
	{
		// An empty entry logs nothing; entry "shop", for example, logs a tap named "dock_shop".
		if (!string.IsNullOrEmpty(entry)) Tap("dock_" + entry);
	}

	private static readonly List<Dictionary<string, object>> buffer = new List<Dictionary<string, object>>();
	/// <summary>
	/// Guards milestones within this process; the SaveHandler key in VisaMilestone carries the same
	/// guard across launches.
	/// </summary>
	private static readonly HashSet<string> milestonesSent = new HashSet<string>();

	/// <summary>
	/// One-shot milestone, logged even outside the onboarding window. The
	/// SaveHandler key makes sure each milestone is reported only once; when
	/// the window is already closed the milestone is flushed at once.
	/// </summary>
	public static void VisaMilestone(string name, string context = null)
	{
		if (string.IsNullOrEmpty(name) || milestonesSent.Contains(name)) return;
		milestonesSent.Add(name);
		string key = "TELEMETRY_VISA_" + name;
		// The in-memory set is filled before this check, so the save store is read at most once
		// per name per process.
		if (SaveHandler.HasValue(key)) return;
		SaveHandler.SetValue(key, true);
		// ignoreWindow is true, so the milestone is buffered even after onboarding has ended.
		Log("visa_milestone", name, context, true);
		// Once inactive, Log buffers no other events, so the count would never reach FLUSH_AT;
		// flushing here sends the milestone without waiting.
		if (!active) Flush();
	}

	private static bool firstOpenPending;

	/// <summary>Very first launch only. The flag stays pending until the batch carrying it is answered without errors.</summary>
	public static void AppFirstOpen()
	{
		// The flag is written only by the Flush callback after a batch holding app_first_open
		// succeeds, so an unsent or failed first batch lets the next launch report it again.
		if (SaveHandler.HasValue("TELEMETRY_FIRST_OPEN") && SaveHandler.GetValue<bool>("TELEMETRY_FIRST_OPEN")) return;
		firstOpenPending = true;
		// Still subject to the window check, so the event is only buffered while onboarding is
		// active.
		ScreenView(Screen.AppFirstOpen);
	}

	/// <summary>Onboarding is over - telemetry stays off for good.</summary>
	public static void MarkOnboardingComplete()
	{
		// Persisted so that OnboardingActive also turns telemetry off on later launches; the flush
		// sends what was buffered before the switch.
		SaveHandler.SetValue("TELEMETRY_ONBOARDING_DONE", true);
		active = false;
		Flush();
	}

	private static void Log(string type, string name, string context, bool ignoreWindow = false)
	{
		// Empty names are dropped; any other event needs both the active flag and an open window,
		// unless ignoreWindow is set.
		if (string.IsNullOrEmpty(name) || (!ignoreWindow && (!active || !OnboardingActive()))) return;
		Dictionary<string, object> e = new Dictionary<string, object>
		{
			{"type", type},
			{"name", name},
			{"seq", ++seq}
		};
		// Must run before elapsed is computed; otherwise a first event would be measured from
		// DateTime's default value.
		string session = Session; // sets sessionStartUtc on the very first event
		// Whole seconds since the session started, rounded down and never negative: an event 90.7
		// s in gives 90, and a clock set back gives 0.
		e["elapsed"] = (int)Math.Max(0, Math.Floor((DateTime.UtcNow - sessionStartUtc).TotalSeconds));
		if (!string.IsNullOrEmpty(context)) e["context"] = Truncate(context, MAX_CONTEXT);
		buffer.Add(e);
		// Overflow removes index 1, so with 201 events the second-oldest one goes.
		while (buffer.Count > MAX_BATCH)
		{
			// Keeps the oldest event.
			buffer.RemoveAt(1);
		}
		// If no token is set yet, Flush returns at once and events keep piling up until MAX_BATCH.
		if (buffer.Count >= FLUSH_AT) Flush();
	}

	private static string Truncate(string value, int max)
	{
		// Null, empty and short-enough strings come back unchanged; longer ones keep their first
		// max characters.
		if (string.IsNullOrEmpty(value) || value.Length <= max) return value;
		return value.Substring(0, max);
	}

	/// <summary>Events are only sent while an access token is set.</summary>
	private static bool Attributable()
	{
		return ServerMng.Instance != null && !string.IsNullOrEmpty(ServerMng.Instance.AccessToken);
	}

	public static void Flush()
	{
		// Without a token the buffer is left as it is, so events logged before login go out with a
		// later flush.
		if (buffer.Count == 0 || !Attributable()) return;
		int n = buffer.Count < MAX_BATCH ? buffer.Count : MAX_BATCH;
		List<object> batch = new List<object>(n);
		bool carriesFirstOpen = false;
		for (int i = 0; i < n; i++)
		{
			object name;
			// Each event is checked for the app_first_open name only while the flag is pending;
			// the call resolves to string's Equals override, so the match is by content.
			if (firstOpenPending && buffer[i].TryGetValue("name", out name) && Screen.AppFirstOpen.Equals(name)) carriesFirstOpen = true;
			batch.Add(buffer[i]);
		}
		// Events leave the buffer before the call is made; the callback below only settles the
		// first-open flag and puts no events back.
		buffer.RemoveRange(0, n);
		string callName = "telemetry.log";
		Dictionary<string, object> body = new Dictionary<string, object>
		{
			{ "clientSession", Session },
			{ "installId", InstallId },
			{ "clientVersion", GameConfig.GAME_VERSION },
			{ "platform", ServerConfig.PLATFORM },
			{ "deviceModel", Truncate(UnityEngine.SystemInfo.deviceModel, MAX_DEVICE) },
			{ "operatingSystem", Truncate(UnityEngine.SystemInfo.operatingSystem, MAX_DEVICE) },
			{ "systemMemory", UnityEngine.SystemInfo.systemMemorySize },
			{ "events", batch }
		};
		// The callback marks the first launch as reported only when this batch held app_first_open
		// and the answer has no errors; a null errors object counts as success.
		API.DoSingleApiCall(new APICall(callName, body, (Data data, ErrorsData errors) =>
		{
			if (carriesFirstOpen && (errors == null || !errors.HasErrors()))
			{
				firstOpenPending = false;
				SaveHandler.SetValue("TELEMETRY_FIRST_OPEN", true);
			}
		}, null, false));
		// Anything left after taking MAX_BATCH events goes out as another call.
		if (buffer.Count > 0) Flush();
	}

	/// <summary>
	/// Onboarding window : open until the onboarding is marked done or two
	/// weeks have passed since the player's registration.
	/// </summary>
	private static bool OnboardingActive()
	{
		// Once closed, the window stays closed for the rest of the process, because both exits
		// below also clear active.
		if (!active) return false;
		if (SaveHandler.HasValue("TELEMETRY_ONBOARDING_DONE") && SaveHandler.GetValue<bool>("TELEMETRY_ONBOARDING_DONE"))
		{
			active = false;
			return false;
		}
		Player me = PlayerMng.Instance != null ? PlayerMng.Instance.Player : null;
		// With no loaded player or a registration time of 0, the window stays open; otherwise it
		// closes once more than SAFETY_CAP_SECONDS have passed since registration.
		if (me != null && me.RegistrationTime > 0 && AcuteUtils.Timestamp - me.RegistrationTime > SAFETY_CAP_SECONDS)
		{
			active = false;
			return false;
		}
		return true;
	}
}

/// <summary>
/// Session edges : spawned before the first scene loads, reports the first
/// launch, and flushes the buffered events and saves whenever the game is
/// paused, loses focus or quits.
/// </summary>
public class TelemetryLifecycle : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Lets Spawn return early instead of creating a second holder.
	/// </summary>
	private static TelemetryLifecycle instance;

	[UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Spawn()
	{
		if (instance != null) return;
		UnityEngine.GameObject holder = new UnityEngine.GameObject("TelemetryLifecycle");
		// Kept across scene loads, so the pause, focus and quit hooks fire for the whole run.
		UnityEngine.Object.DontDestroyOnLoad(holder);
		instance = holder.AddComponent<TelemetryLifecycle>();
		// Runs before the first scene loads, so the first-open event is logged ahead of any screen
		// view.
		Telemetry.AppFirstOpen();
	}

	private void OnApplicationPause(bool paused)
	{
		// Only the move into pause flushes; resuming triggers nothing.
		if (paused) Leaving();
	}

	private void OnApplicationFocus(bool focused)
	{
		if (!focused) Leaving();
	}

	private void OnApplicationQuit()
	{
		Leaving();
	}

	private static void Leaving()
	{
		// Sends the buffer if a token is set, then writes the save data, which holds the milestone
		// and onboarding flags set earlier.
		Telemetry.Flush();
		SaveHandler.SaveNow();
	}
}
