/*
 * The server calls of missions and seasons: the player's missions by category ID, the current
 * season and the player's standing in it, the season's levels, one level's rewards with their
 * text lines (line 0 is a header), and the claim of one level.
 */
using System;
using System.Collections.Generic;

public static class MissionsHandler
{
    public static void LoadMissions(Action<Dictionary<int, List<PlayerMission>>> done, bool priority)
    {
        ServerCalls.Send("missions.list", null, d =>
        {
            var byCategory = new Dictionary<int, List<PlayerMission>>();
            foreach (PlayerMission pM in ServerCalls.List(d, "missions", m => new PlayerMission(m)))
            {
                if (!byCategory.TryGetValue(pM.Mission.CategoryID, out List<PlayerMission> list))
                    byCategory[pM.Mission.CategoryID] = list = new List<PlayerMission>();
                list.Add(pM);
            }
            done(byCategory);
        }, null, priority);
    }

    /// <summary>The season is null when none is running.</summary>
    public static void LoadSeasonInfos(Action<MissionSeason, SeasonPlayer> done)
    {
        ServerCalls.Send("missions.season", null, d =>
            done(d.GetData("season").IsNull() ? null : new MissionSeason(d.GetData("season")), new SeasonPlayer(d.GetData("player"))));
    }

    public static void GetLevels(Action<List<SeasonLevel>> done)
    {
        ServerCalls.Send("missions.levels", null, d => done(ServerCalls.List(d, "levels", l => new SeasonLevel(l))));
    }

    /// <summary>A failed call answers null lists, so the caller knows the level is done with.</summary>
    public static void GetSeasonLevelReward(SeasonLevel level, Action<List<Reward>, List<string>> done)
    {
        ServerCalls.Send("missions.levelReward", new Dictionary<string, object> { ["level"] = level.ID },
            d => done(ServerCalls.List(d, "rewards", r => new Reward(r)), ServerCalls.List(d, "lines", l => l.Raw as string)),
            _ => done(null, null));
    }

    public static void ClaimSeasonLevelReward(SeasonLevel level, Action<List<Reward>> done)
    {
        ServerCalls.Send("missions.claimLevel", new Dictionary<string, object> { ["level"] = level.ID },
            d => done(ServerCalls.List(d, "rewards", r => new Reward(r))));
    }
}
