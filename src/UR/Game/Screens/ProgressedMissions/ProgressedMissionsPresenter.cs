/*
 * Owns the mission toast and the objective list. Show puts a progressed mission on the toast, or
 * queues it while another one is up; Dismiss asks the view to fade the toast, and Faded shows the
 * next queued mission, else asks the game for its next progressed one. The placement follows the
 * scene (Rift, fight result, fight, elsewhere the top) and the orientation. It also tells what a
 * completed mission offers (Kate's box for a contract task, its rewards otherwise), how progress
 * reads, and the translation keys of the toast's fixed texts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UR.Game.Screens.ProgressedMissions
{
	public sealed class ProgressedMissionsPresenter : IDisposable
	{
		public static readonly string CompletedKey = "Mission completed";
		public static readonly string KateBoxKey = "Reward in Kate's box";
		public static readonly string NoMissionKey = "No mission in progress right now.";

		private readonly IProgressedMissionsData data;
		private readonly IProgressedMissionsNav nav;
		private readonly Queue<PlayerMission> queue = new Queue<PlayerMission>();
		/// <summary>Set once the shown toast is asked to go, so a second tap does not fade it twice.</summary>
		private bool dismissed;

		public event Action<ProgressedMissionsChange> Changed;

		public bool Showing { get; private set; }
		public PlayerMission Current { get; private set; }
		/// <summary>The objective list's snapshot, taken by OpenList; null when the game has none.</summary>
		public List<PlayerMission> Objectives { get; private set; }

		public ProgressedMissionsPresenter(IProgressedMissionsData data, IProgressedMissionsNav nav)
		{
			this.data = data ?? throw new ArgumentNullException("data");
			this.nav = nav ?? throw new ArgumentNullException("nav");
		}

		public MissionToastPlacement Placement =>
			data.InRift ? MissionToastPlacement.Rift
			: data.OnFightResult ? MissionToastPlacement.FightResult
			: data.InFight ? MissionToastPlacement.Fight
			: MissionToastPlacement.Top;

		public bool Land => data.Landscape;

		/// <summary>One number per placement and orientation, so a view re-places the toast when it changes.</summary>
		public int PlacementContext => (int)Placement * 2 + (Land ? 1 : 0);

		public void Show(PlayerMission m)
		{
			if (m == null) return;
			if (Showing)
			{
				queue.Enqueue(m);
				return;
			}
			Current = m;
			Showing = true;
			dismissed = false;
			Changed?.Invoke(ProgressedMissionsChange.Toast);
		}

		public MissionDoneAction DoneAction(PlayerMission m)
		{
			if (m == null || !m.IsDone) return MissionDoneAction.None;
			if (m.Mission != null && data.IsTask(m.Mission.ID)) return MissionDoneAction.KateBox;
			return m.MissionPrizes != null && m.MissionPrizes.Count > 0 ? MissionDoneAction.EventClaim : MissionDoneAction.None;
		}

		public void ShowRewards()
		{
			if (Current != null) nav.ShowRewards(Current);
		}

		public void Dismiss()
		{
			if (!Showing || dismissed) return;
			dismissed = true;
			Changed?.Invoke(ProgressedMissionsChange.Dismissed);
		}

		/// <summary>The view's fade-out is over: the toast is free for the next mission.</summary>
		public void Faded()
		{
			Showing = false;
			Current = null;
			if (queue.Count > 0) Show(queue.Dequeue());
			else data.ShowNextProgressedMission();
		}

		public void OpenList()
		{
			List<PlayerMission> now = data.Objectives;
			Objectives = now != null ? new List<PlayerMission>(now) : null;
			Changed?.Invoke(ProgressedMissionsChange.ObjectiveList);
		}

		public void OpenPrizes(PlayerMission m)
		{
			if (m != null) nav.ShowPrizes(m);
		}

		/// <summary>An unfinished mission with a known goal shows a bar and its count.</summary>
		public static bool ShowsProgress(PlayerMission m) => m != null && !m.IsDone && m.Mission != null && m.Mission.Quantity > 0;

		public static float Ratio(PlayerMission m)
		{
			if (m == null) return 0f;
			if (m.Mission == null || m.Mission.Quantity <= 0) return m.IsDone ? 1f : 0f;
			return Mathf.Clamp01((float)m.Quantity / m.Mission.Quantity);
		}

		/// <summary>"2 / 3"; the toast adds the share done, "2 / 3 · 67%".</summary>
		public static string ProgressText(PlayerMission m, bool forToast)
		{
			if (m == null || m.Mission == null) return "";
			string text = Mathf.Min(m.Quantity, m.Mission.Quantity) + " / " + m.Mission.Quantity;
			return forToast ? text + " · " + Mathf.RoundToInt(Ratio(m) * 100f) + "%" : text;
		}

		/// <summary>A completed mission with prizes stays until the player taps it; any other toast goes by itself.</summary>
		public static bool AutoHides(PlayerMission m) => m == null || !m.IsDone || m.MissionPrizes == null || m.MissionPrizes.Count == 0;

		public void Dispose()
		{
			Changed = null;
			queue.Clear();
		}
	}
}
