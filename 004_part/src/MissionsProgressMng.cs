/*
 * Watches the player's missions progress: while logged in it asks the server every few seconds
 * which missions progressed since its last answer, and raises MissionsProgressed with their IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionsProgressMng : MonoBehaviour
{
    const float PollSeconds = 5f;

    public static event Action<List<int>> MissionsProgressed;

    public static MissionsProgressMng Instance { get; private set; }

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
        }, _ => asking = false);
    }
}
