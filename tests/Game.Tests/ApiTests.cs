/*
 * The batched server calls: sections, queue order, the slot cap, cancel, the queue cap, token
 * refresh and logout, transport failures and the plain web queries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class ApiTests : ServerTest
{
    /// <summary>
    /// Records each outcome in order: the call's name on success, or the name and the error on
    /// failure, so a failure line ends with whatever the error prints, such as #0 or #405.
    /// </summary>
    static APICall Call(string name, List<string> log)
    {
        return new APICall(name, null, (data, errors) => log.Add(name), error => log.Add(name + " failed: " + error));
    }

    [Fact]
    public void EachCallOfABatchGetsItsOwnSection()
    {
        Login();
        Data player = null, config = null;
        bool completed = false;
        // Both calls travel in one post, and the request's own callback fires once both have
        // answered.
        API.DoApiRequest(new APIRequest(() => completed = true)
            .AddAPICall(new APICall("player.get", null, (d, e) => player = d))
            .AddAPICall(new APICall("general.config", null, (d, e) => config = d)));
        Assert.True(EngineHost.RunUntil(() => completed));

        Assert.Equal("Rookie", player.Get<string>("name"));
        // The config answer carries a discord section but the player's does not, so each call
        // reads only its own part.
        Assert.False(player.Exist("discord"));
        Assert.True(config.GetData("discord").Get<bool>("enabled"));
        // ApiBatches lists the call names of each post in order, so the last post held both calls.
        Assert.Equal(new[] { "player.get", "general.config" }, Server.ApiBatches.Last());
    }

    [Fact]
    public void PriorityFirstAtMostFourAtOnceAndCancelledNeverRuns()
    {
        Login();
        // The slow player.get calls keep three of the four slots busy for 400 ms.
        Server.CallDelayMs["player.get"] = 400;
        var log = new List<string>();
        for (int i = 0; i < 3; i++) API.DoSingleApiCall(Call("player.get", log));
        API.DoSingleApiCall(Call("general.config", log));          // the one slot that frees first
        API.DoSingleApiCall(Call("discord.inviteCreate", log));
        // With four posts in flight, this call and the one above wait in the queue.
        long cancelled = API.DoSingleApiCall(Call("discord.token", log));
        // The priority call goes ahead of both queued calls, so it takes the slot general.config
        // frees, before discord.inviteCreate.
        API.DoPriorityApiCall(Call("status.get", log));
        // Cancelled while still queued, it is never sent; the six expected entries are three
        // player.get, general.config, status.get and discord.inviteCreate.
        API.CancelAPIRequest(cancelled);
        Assert.True(EngineHost.RunUntil(() => log.Count == 6));

        // The server counts simultaneous posts, and four is the cap.
        Assert.Equal(4, Server.MaxConcurrentApiPosts);
        Assert.Equal(new[] { "general.config", "status.get", "discord.inviteCreate" }, log.Take(3));
        Assert.DoesNotContain(Server.ApiBatches, b => b[0] == "discord.token");
        Assert.DoesNotContain("discord.token", log);
    }

    [Fact]
    public void TheQueueHoldsAtMost256Requests()
    {
        Login();
        // Slow answers keep the first four in flight, so the other 256 fill the queue.
        Server.ResponseDelayMs = 300;
        var ids = new List<long>();
        for (int i = 0; i < 4 + 256; i++) ids.Add(API.DoSingleApiCall(new APICall("player.get", null)));
        Assert.DoesNotContain(-1L, ids);
        // A full queue refuses the call and returns the id -1.
        Assert.Equal(-1L, API.DoSingleApiCall(new APICall("player.get", null)));
        // Cancelling empties the queue so none of these calls run into later tests.
        foreach (long id in ids) API.CancelAPIRequest(id);
    }

    [Fact]
    public void AStaleTokenIsRefreshedOnceAndTheBatchResent()
    {
        Login();
        string oldToken = ServerMng.Instance.AccessToken;
        // The server now answers 401 to the current access token.
        Server.ExpireAccessTokens();
        var log = new List<string>();
        API.DoSingleApiCall(Call("player.get", log));
        Assert.True(EngineHost.RunUntil(() => log.Count == 1));

        Assert.Equal("player.get", log[0]);
        Assert.NotEqual(oldToken, ServerMng.Instance.AccessToken);
        // The last three posts are the refused call, one refresh and then the same call resent;
        // its callback ran just once.
        Assert.Equal(new[] { "player.get", "auth.refresh", "player.get" }, Server.ApiBatches.TakeLast(3).Select(b => b[0]));
    }

    [Fact]
    public void CallsOnAStaleTokenShareOneRefresh()
    {
        Login();
        Server.ExpireAccessTokens();
        Server.CallDelayMs["auth.refresh"] = 300;    // every 401 is in before the refresh answers
        var log = new List<string>();
        // Three separate posts, each refused with 401.
        for (int i = 0; i < 3; i++) API.DoSingleApiCall(Call("player.get", log));
        Assert.True(EngineHost.RunUntil(() => log.Count == 3));

        Assert.All(log, l => Assert.Equal("player.get", l));
        // All three waited on a single refresh and were then resent.
        Assert.Single(Server.ApiBatches, b => b[0] == "auth.refresh");
        Assert.NotNull(PlayerMng.Instance.Player);
    }

    [Fact]
    public void AFailedRefreshLogsOut()
    {
        Login();
        Server.ExpireAccessTokens();
        // With the refresh token revoked too, the refresh itself fails.
        Server.RevokeRefreshTokens();
        var log = new List<string>();
        API.DoSingleApiCall(Call("player.get", log));
        Assert.True(EngineHost.RunUntil(() => PlayerMng.Instance.Player == null));
        // Logging out also drops the saved refresh token.
        Assert.False(ServerMng.Instance.HasRefreshToken);
        // Neither callback of the pending call runs after the logout.
        Assert.Empty(log);
    }

    [Fact]
    public void ARefusedConnectionFailsEachCallAndShowsOnePopup()
    {
        // With no server listening, each post fails at the connection level.
        Server.Stop();
        var log = new List<string>();
        API.DoApiRequest(new APIRequest().AddAPICall(Call("player.get", log)).AddAPICall(Call("general.config", log)));
        API.DoSingleApiCall(Call("general.config", log));
        // Three failures: the two calls of the batch and the single call.
        Assert.True(EngineHost.RunUntil(() => log.Count == 3));

        // A transport failure reports error code 0.
        Assert.All(log, l => Assert.EndsWith("#0", l));
        Assert.True(GenericPopupView.Instance.IsOpen);
        int closed = 0;
        GenericPopupView.Instance.Closed += () => closed++;
        // One Close fires Closed once and leaves nothing open, so the failed posts opened one
        // popup between them.
        GenericPopupView.Instance.Close();
        Assert.Equal(1, closed);
        Assert.False(GenericPopupView.Instance.IsOpen);
    }

    [Fact]
    public void AnHttpErrorStatusFailsEachCallAndReachesTheErrorsHandler()
    {
        var logged = new List<string>();
        // Captures the game's log lines so the HTTP error message can be checked below.
        Application.LogCallback onLog = (line, stack, type) => logged.Add(line);
        Application.logMessageReceived += onLog;
        try
        {
            ServerConfig.Use(Server.BaseUrl + "gone/");    // the server answers 405 there
            var log = new List<string>();
            API.DoSingleApiCall(Call("player.get", log));
            Assert.True(EngineHost.RunUntil(() => log.Count == 1));
            // The failure carries the HTTP status as its code.
            Assert.EndsWith("#405", log[0]);
            Assert.Contains("[API] HTTP error 405", logged);
        }
        finally { Application.logMessageReceived -= onLog; }
    }

    [Fact]
    public void WebQueriesAndTheLoginUrl()
    {
        Dictionary<string, object> status = null;
        // The page's JSON comes back as a dictionary.
        API.QueryWebPage(Server.BaseUrl + "status.json", s => status = s);
        Assert.True(EngineHost.RunUntil(() => status != null));
        Assert.True(status.ContainsKey("serverTime"));

        // Arguments are URL-encoded: + becomes %2B, / becomes %2F and the space becomes +. The
        // check lower-cases the result so the hex case does not matter, and platform=desktop is
        // appended.
        string url = API.BuildLoginURL("a+b/c", "s 1");
        Assert.StartsWith(ServerConfig.WEBLOGIN_URL + "?", url);
        Assert.Equal("?code_challenge=a%2bb%2fc&state=s+1&platform=desktop", url.Substring(ServerConfig.WEBLOGIN_URL.Length).ToLowerInvariant());
        // Opening hands the URL to Browser, which keeps the last one opened.
        API.OpenLoginURL(url);
        Assert.Equal(url, Browser.LastUrl);
    }
}
