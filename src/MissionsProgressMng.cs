/*
 * Watches the player's missions progress: while logged in it asks the server every few seconds
 * which missions progressed since its last answer, and raises MissionsProgressed with their IDs.
 * It then reloads Kate's contract (a task may be done now) and the player's missions: Objectives
 * are the unfinished ones whose prerequisite is done, and the progressed ones queue for the
 * mission toast, shown one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionsProgressMng : MonoBehaviour
{
    const float PollSeconds = 5f;

    public static event Action<List<int>> MissionsProgressed;

    public static MissionsProgressMng Instance { get; private set; }

    public List<PlayerMission> Objectives { get; private set; }

    readonly Queue<PlayerMission> progressed = new Queue<PlayerMission>();
    long seen;          // the server's progress count at the last answer
    float nextPoll;
    bool asking;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (asking || Time.unscaledTime < nextPoll || ServerMng.Instance == null || string.IsNullOrEmpty(ServerMng.Instance.AccessToken)) return;
        asking = true;
        nextPoll = Time.unscaledTime + PollSeconds;
        ServerCalls.Send("missions.progressed", new Dictionary<string, object> { ["since"] = seen }, d =>
        {
            asking = false;
            seen = d.Get<long>("count");
            List<int> ids = ServerCalls.List(d, "ids", id => Data.Convert<int>(id.Raw));
            if (ids.Count > 0) MissionsProgressed?.Invoke(ids);
            if (ids.Count > 0 || Objectives == null) LoadMissions(ids);
        }, _ => asking = false);
    }

    void LoadMissions(List<int> ids)
    {
        ContractHandler.Refresh(() => MissionsHandler.LoadMissions(byCategory =>
        {
            List<PlayerMission> all = byCategory.Values.SelectMany(l => l).ToList();
            Objectives = all.Where(pM => !pM.IsDone && (pM.Mission.MissionBeforeID == 0
                || all.Any(o => o.Mission.ID == pM.Mission.MissionBeforeID && o.IsDone))).ToList();
            foreach (int id in ids)
            {
                PlayerMission pM = all.FirstOrDefault(o => o.Mission.ID == id);
                if (pM != null) progressed.Enqueue(pM);
            }
            ShowNextProgressedMission();
        }, false));
    }

    /// <summary>Puts the next queued mission on the toast, unless one is showing.</summary>
    public void ShowNextProgressedMission()
    {
        ProgressedMissionsUITKView view = ProgressedMissionsUITKView.Instance;
        if (view == null || view.IsShowing || progressed.Count == 0) return;
        view.ShowProgressedMission(progressed.Dequeue());
    }
}
