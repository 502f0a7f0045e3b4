/*
 * The player's community: the followed players who are online now, and a player found by ID
 * (null when there is none).
 */
using System;
using System.Collections.Generic;

public static class CommunityHandler
{
    public static void LoadOnlineFollowed(Action<List<Player>, bool> done)
    {
        ServerCalls.Send("community.followedOnline", null, d => done(ServerCalls.List(d, "players", p => new Player(p)), d.Get<bool>("hasNext")));
    }

    public static void FindPlayerByID(long id, Action<Player> done)
    {
        ServerCalls.Send("community.player", new Dictionary<string, object> { ["id"] = id }, d => done(new Player(d.GetData("player"))), _ => done(null));
    }
}
