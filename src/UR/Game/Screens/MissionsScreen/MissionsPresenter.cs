/*
 * Holds the missions screen state and turns user actions into changes that views can redraw. Load
 * fills the mission lists through IMissionsData. If seasons are unlocked, it also fetches season
 * and story data, and each of those callbacks reports its own change later. Every change goes out
 * through Changed as a MissionsChange flag set, and views then read the query methods such as
 * ScopeMissions, SearchResults and the counts. Popups and screen changes go out through
 * IMissionsNavigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UR.Game.Screens.MissionsScreen
{
	public sealed class MissionsPresenter : IDisposable
	{
		public const int SCOPE_CLASSIC = 0;
		public const int SCOPE_SEASONAL = 1;
		/// <summary>
		/// Tabs are indexed 0 to 5: indices 0 to 2 are classic and 3 to 5 are seasonal, so CurCat =
		/// scope * CATS_PER_SCOPE + sub. For example, seasonal sub-tab 1 gives 1 * 3 + 1 = 4.
		/// </summary>
		public const int CATS_PER_SCOPE = 3;

		private readonly IMissionsData data;
		private readonly IMissionsNavigation nav;

		/// <summary>
		/// Remembers the last sub-tab per scope, indexed by SCOPE_CLASSIC or SCOPE_SEASONAL, so
		/// going back to a scope restores its sub-tab.
		/// </summary>
		private readonly int[] lastSubInScope = new int[2];

		/// <summary>
		/// Stays null until the first Load callback. Keys are category IDs from CatId, not tab
		/// indices.
		/// </summary>
		public Dictionary<int, List<PlayerMission>> Missions { get; private set; }
		public MissionSeason Season { get; private set; }
		public SeasonPlayer SeasonPlayer { get; private set; }
		public List<MissionStory> Stories { get; private set; } = new List<MissionStory>();
		public int StoryId { get; private set; }

		public int CurCat { get; private set; }
		public string SearchQuery { get; private set; } = "";
		public int StatusFilter { get; private set; }
		public int SortMode { get; private set; }

		/// <summary>
		/// These are one-shot requests: the next Load applies both flags and then clears them.
		/// </summary>
		public bool ForceUnfinished { get; set; }
		public bool ForcePermanent { get; set; }

		public event Action<MissionsChange> Changed;

		public MissionsPresenter(IMissionsData data, IMissionsNavigation nav)
		{
			this.data = data ?? throw new ArgumentNullException("data");
			this.nav = nav ?? throw new ArgumentNullException("nav");
		}

		public bool SeasonsUnlocked { get { return data.SeasonsUnlocked; } }
		/// <summary>
		/// For example, CurCat 4 is at least 3, so the scope is seasonal.
		/// </summary>
		public int Scope { get { return CurCat >= CATS_PER_SCOPE ? SCOPE_SEASONAL : SCOPE_CLASSIC; } }
		public int LastSubInScope(int scope) { return lastSubInScope[scope]; }
		public bool Searching { get { return !string.IsNullOrEmpty(SearchQuery); } }

		/// <summary>
		/// Turns a tab index into a MissionsConfig category ID. Any index outside 0 to 5 falls back
		/// to classic permanent.
		/// </summary>
		public static int CatId(int idx)
		{
			switch (idx)
			{
				case 0: return MissionsConfig.CLASSIC_DAILY;
				case 1: return MissionsConfig.CLASSIC_WEEKLY;
				case 2: return MissionsConfig.CLASSIC_PERMANENT;
				case 3: return MissionsConfig.SEASONAL_SHORT;
				case 4: return MissionsConfig.SEASONAL_AVERAGE;
				case 5: return MissionsConfig.SEASONAL_LONG;
				default: return MissionsConfig.CLASSIC_PERMANENT;
			}
		}

		public static readonly string[] CategoryKeys = { "Daily", "Weekly", "Permanent", "Short", "Average", "Long" };
		/// <summary>
		/// Reverse lookup through CatId. It returns an empty key when no tab index maps to the ID.
		/// </summary>
		public static string CategoryKey(int categoryID)
		{
			for (int i = 0; i < CategoryKeys.Length; i++)
				if (CatId(i) == categoryID) return CategoryKeys[i];
			return "";
		}

		/// <summary>
		/// Does a full load, which resets the tab and the status filter. Refresh, by contrast, only
		/// swaps the lists.
		/// </summary>
		public void Load()
		{
			data.LoadMissions(true, m =>
			{
				Missions = m;
				bool permanent = ForcePermanent || !SeasonsUnlocked;
				// Opens on classic permanent (index 2) when seasons are locked or permanent was
				// forced, and on seasonal short (index 3) otherwise.
				CurCat = permanent ? 2 : 3;
				// For example, CurCat 3 gives scope 1 and sub 3 % 3 = 0.
				lastSubInScope[Scope] = CurCat % CATS_PER_SCOPE;
				StatusFilter = ForceUnfinished ? 1 : 0;
				ForcePermanent = false;
				ForceUnfinished = false;
				Raise(MissionsChange.Loaded | MissionsChange.Filters);
				// LoadSeason and LoadStories finish on their own and raise Season and Story when
				// their data arrives, which can be after the flags below.
				if (SeasonsUnlocked) { LoadSeason(); LoadStories(); Raise(MissionsChange.Track); }
				Raise(MissionsChange.Tabs | MissionsChange.List | MissionsChange.Contract | MissionsChange.Dares);
			});
		}

		void LoadSeason()
		{
			data.LoadSeasonInfos((season, seasonPlayer) =>
			{
				SeasonPlayer = seasonPlayer;
				Season = season;
				Raise(MissionsChange.Season);
			});
		}

		void LoadStories()
		{
			data.LoadStories(stories =>
			{
				Stories = stories ?? new List<MissionStory>();
				// Keeps the selected story if it is still in the list. Otherwise it picks the
				// first story, or 0 when the list is empty.
				if (!Stories.Any(s => s.Id == StoryId)) StoryId = Stories.Count > 0 ? Stories[0].Id : 0;
				Raise(MissionsChange.List | MissionsChange.Story);
			});
		}

		public void MissionsProgressed(ICollection<int> missionIds)
		{
			if (Missions == null || !SeasonsUnlocked || missionIds == null) return;
			// Reloads stories only when one of the progressed IDs is a step of some story.
			if (Stories.Any(s => s.Steps.Any(st => missionIds.Contains(st.Id)))) LoadStories();
		}

		/// <summary>
		/// Falls back to the first story, and is null when there are no stories.
		/// </summary>
		public MissionStory CurrentStory { get { return Stories.FirstOrDefault(s => s.Id == StoryId) ?? Stories.FirstOrDefault(); } }
		/// <summary>
		/// The story view shows only while the seasonal sub-tab is average (4), and never during a search.
		/// </summary>
		public bool ShowsStory { get { return !Searching && lastSubInScope[SCOPE_SEASONAL] == 1 && Stories.Count > 0; } }
		/// <summary>
		/// Only the first story in the list can count as new, and only while none of its steps are
		/// done.
		/// </summary>
		public bool IsNewWeek(MissionStory s) { return Stories.Count > 0 && Stories[0] == s && s.Done == 0; }

		public void SelectStory(int id)
		{
			if (StoryId == id) return;
			StoryId = id;
			Raise(MissionsChange.List | MissionsChange.Story);
		}

		bool InStory(PlayerMission pM) { return Stories.Any(s => s.Steps.Any(st => st.Id == pM.Mission.ID)); }

		public void Refresh(Func<bool> active)
		{
			// refreshPending blocks overlapping reloads. The active callback is checked again
			// inside the reply, because the screen may have become inactive while the load ran.
			if (!active() || Missions == null || refreshPending) return;
			refreshPending = true;
			data.LoadMissions(false, m =>
			{
				refreshPending = false;
				if (!active()) return;
				Missions = m;
				Raise(MissionsChange.List);
				if (SeasonsUnlocked) LoadSeason();
			});
		}
		bool refreshPending;

		public void SelectScope(int scope)
		{
			if (Scope == scope) return;
			// Restores the scope's remembered sub-tab rather than resetting it to 0.
			CurCat = scope * CATS_PER_SCOPE + lastSubInScope[scope];
			Raise(MissionsChange.Tabs | MissionsChange.List);
		}

		public void SelectSub(int scope, int idx, bool refreshTabs)
		{
			lastSubInScope[scope] = idx;
			CurCat = scope * CATS_PER_SCOPE + idx;
			// Raises Filters, plus Tabs only when the caller asks for it.
			Raise(refreshTabs ? (MissionsChange.Tabs | MissionsChange.Filters) : MissionsChange.Filters);
		}

		public void SetSearch(string q)
		{
			SearchQuery = q ?? "";
			Raise(MissionsChange.Tabs | MissionsChange.List | MissionsChange.Filters);
		}

		public void SetStatus(int v) { StatusFilter = v; Raise(MissionsChange.List | MissionsChange.Filters); }
		public void SetSort(int v) { SortMode = v; Raise(MissionsChange.List | MissionsChange.Filters); }

		/// <summary>
		/// StatusFilter 0 keeps every mission, 1 keeps only unfinished ones and 2 keeps only done
		/// ones.
		/// </summary>
		public bool PassesFilters(PlayerMission pM)
		{
			if (StatusFilter == 1 && pM.IsDone) return false;
			if (StatusFilter == 2 && !pM.IsDone) return false;
			return true;
		}

		/// <summary>
		/// Runs a case-insensitive substring match on the name, then on DescriptionText, which for
		/// a locked mission is the unlock hint. An empty query matches everything, because IndexOf
		/// with an empty string returns 0.
		/// </summary>
		public bool MatchesSearch(PlayerMission pM)
		{
			string q = SearchQuery.ToLower();
			if (pM.Mission.Name != null && pM.Mission.Name.ToLower().IndexOf(q, StringComparison.Ordinal) >= 0) return true;
			string desc = DescriptionText(pM);
			return desc != null && desc.ToLower().IndexOf(q, StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// SortMode 1 orders by progress ratio, highest first. For example, 3/4 = 0.75 comes before
		/// 1/2 = 0.5, and missions with a zero target count as 0. Any other mode orders by end
		/// date, earliest first.
		/// </summary>
		public IEnumerable<PlayerMission> Sort(List<PlayerMission> list)
		{
			if (SortMode == 1)
				return list.OrderByDescending(m => m.Mission.Quantity > 0 ? (float)m.Quantity / m.Mission.Quantity : 0f);
			return list.OrderBy(m => m.Mission.DateEnd);
		}

		public IEnumerable<PlayerMission> BlackMarket()
		{
			if (Missions == null) yield break;
			foreach (var kvp in Missions)
				foreach (var pM in kvp.Value)
					if (pM.Mission.IsBlackMarket()) yield return pM;
		}

		public List<PlayerMission> AllRegular()
		{
			// Flattens every category and drops black-market entries. Distinct removes a
			// PlayerMission instance listed under more than one key.
			return Missions.Values.SelectMany(l => l).Where(pM => !pM.Mission.IsBlackMarket()).Distinct().ToList();
		}

		public List<PlayerMission> SearchResults()
		{
			return Sort(AllRegular().Where(MatchesSearch).ToList()).ToList();
		}

		public IEnumerable<PlayerMission> ScopeMissions(int scope)
		{
			// Reads the remembered sub-tab instead of CurCat, so it works for the scope that is
			// not shown.
			int workCat = CatId(scope * CATS_PER_SCOPE + lastSubInScope[scope]);
			if (!Missions.TryGetValue(workCat, out List<PlayerMission> list))
				return Enumerable.Empty<PlayerMission>();
			// On the seasonal average tab, while stories exist, missions that are story steps are
			// left out of the list.
			bool storyTab = workCat == MissionsConfig.SEASONAL_AVERAGE && Stories.Count > 0;
			return Sort(list.Where(pM => !pM.Mission.IsBlackMarket() && PassesFilters(pM) && !(storyTab && InStory(pM))).ToList());
		}

		public int LeftIn(int catIdx)
		{
			if (!Missions.TryGetValue(CatId(catIdx), out List<PlayerMission> list)) return 0;
			// Counts unfinished missions that are not black-market. A category missing from
			// Missions gives 0.
			return list.Count(m => !m.IsDone && !m.Mission.IsBlackMarket());
		}

		public int DoneClassic()
		{
			int n = 0;
			for (int i = 0; i < CATS_PER_SCOPE; i++)
				if (Missions.TryGetValue(CatId(i), out List<PlayerMission> list))
					n += list.Count(m => m.IsDone && !m.Mission.IsBlackMarket());
			return n;
		}

		/// <summary>
		/// These counts cover all three seasonal categories and include black-market missions,
		/// unlike LeftIn and DoneClassic. Both counts stay 0 before the first load.
		/// </summary>
		public void SeasonCounts(out int done, out int available)
		{
			done = 0; available = 0;
			if (Missions == null) return;
			foreach (var kvp in Missions)
				if (kvp.Key == MissionsConfig.SEASONAL_SHORT || kvp.Key == MissionsConfig.SEASONAL_AVERAGE || kvp.Key == MissionsConfig.SEASONAL_LONG)
					foreach (var pM in kvp.Value) { available++; if (pM.IsDone) done++; }
		}

		public PlayerMission MissionByID(int id)
		{
			if (Missions != null)
				foreach (var kvp in Missions)
					foreach (var pM in kvp.Value)
						if (pM.Mission.ID == id) return pM;
			return null;
		}

		public PlayerMission FindPlayerMission(int missionID)
		{
			if (Missions != null)
				foreach (var kvp in Missions)
					foreach (var pM in kvp.Value)
						if (pM.Mission != null && pM.Mission.ID == missionID) return pM;
			return null;
		}

		/// <summary>
		/// A mission that has a prerequisite shows its own description only once that prerequisite
		/// is done. Until then it shows an unlock hint, naming the prerequisite when it is found in
		/// the loaded lists.
		/// </summary>
		public string DescriptionText(PlayerMission pM)
		{
			if (pM.Mission.MissionBeforeID != 0)
			{
				PlayerMission before = MissionByID(pM.Mission.MissionBeforeID);
				if (before == null) return data.Text(T._TAG("Complete a mission to unlock this mission"), null);
				return before.IsDone ? pM.Mission.Description : data.Text(T._TAG("Complete the mission {0} to unlock this mission"), before.Mission.Name);
			}
			return pM.Mission.Description;
		}

		public bool IsContractTask(PlayerMission pM) { return data.IsContractTask(pM.Mission.ID); }

		public static bool HasPrizes(PlayerMission pM)
		{
			return pM.PrizesDescription != null && pM.PrizesDescription.Any(p => !string.IsNullOrWhiteSpace(p));
		}

		/// <summary>
		/// A locked mission only gets an alert. Otherwise, showPrizes opens the prize alert, while
		/// false opens the preview, and only when HasPrizes is true.
		/// </summary>
		public void MissionClicked(PlayerMission pM, bool showPrizes = true)
		{
			if (pM.Mission.MissionBeforeID != 0)
			{
				PlayerMission before = MissionByID(pM.Mission.MissionBeforeID);
				if (before == null) { nav.Alert(data.Text(T._TAG("This mission is locked"), null), data.Text(T._TAG("Complete a mission to unlock this mission"), null)); return; }
				if (!before.IsDone) { nav.Alert(data.Text(T._TAG("This mission is locked"), null), data.Text(T._TAG("Complete the mission {0} to unlock this mission"), before.Mission.Name)); return; }
			}
			if (showPrizes) { ShowPrizesPopup(pM); return; }
			if (HasPrizes(pM))
			{
				string subtitle = IsContractTask(pM) ? data.Text(T._TAG("Reward in Kate's box"), null) : DescriptionText(pM);
				nav.PreviewPrizes(pM.Mission.Name, subtitle, pM.PrizesDescription);
			}
		}

		void ShowPrizesPopup(PlayerMission pM)
		{
			// Builds one bullet line per non-empty prize. When there is nothing to list and the
			// mission is unfinished, no popup shows.
			string body = "";
			if (pM.PrizesDescription != null)
				foreach (string p in pM.PrizesDescription)
					if (!string.IsNullOrEmpty(p)) { if (!string.IsNullOrEmpty(body)) body += "\n"; body += "· " + p; }
			if (string.IsNullOrEmpty(body))
			{
				if (!pM.IsDone) return;
				body = data.Text(T._TAG("Mission completed"), null);
			}
			// For contract tasks, the reward note goes first, before the prize lines.
			if (IsContractTask(pM)) body = data.Text(T._TAG("Reward in Kate's box"), null) + "\n" + body;
			// The title carries the description on a second line inside font and size rich-text
			// tags.
			nav.Alert(pM.Mission.Name + "\n<font=\"KOMIKAX_\"><size=32>" + DescriptionText(pM) + "</size></font>", body);
		}

		public void ShowSeasonDetails() { if (Season != null) nav.ShowSeasonLevel(Season, SeasonPlayer); }
		public void ClaimContract() { data.ClaimContract(); }
		public void AcceptDare(Dare d, Action done) { data.AcceptDare(d, done); }
		public void DeclineDare(Dare d, Action done) { data.DeclineDare(d, done); }
		public void Dare(Player p) { nav.StartDare(p); }
		public void ShowProfile(Player p) { nav.ShowProfile(p); }
		public void Back() { nav.Home(); }
		public void MoreInfos() { nav.OpenRules(); }

		/// <summary>
		/// Flattens the state into semicolon-separated pairs, for example
		/// loaded=True;cat=3;scope=1;sub=2,0;search=;status=0;sort=0;season=False.
		/// </summary>
		public string Snapshot()
		{
			var s = new System.Text.StringBuilder();
			s.Append("loaded=").Append(Missions != null).Append(";cat=").Append(CurCat).Append(";scope=").Append(Scope);
			s.Append(";sub=").Append(lastSubInScope[SCOPE_CLASSIC]).Append(',').Append(lastSubInScope[SCOPE_SEASONAL]);
			s.Append(";search=").Append(SearchQuery).Append(";status=").Append(StatusFilter).Append(";sort=").Append(SortMode);
			s.Append(";season=").Append(Season != null);
			return s.ToString();
		}

		void Raise(MissionsChange c) { Changed?.Invoke(c); }
		/// <summary>
		/// Dropping all subscribers means data callbacks that arrive later raise nothing.
		/// </summary>
		public void Dispose() { Changed = null; }
	}
}
