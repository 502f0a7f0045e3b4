/*
 * The loopback listener that catches the browser login's redirect.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the loopback listener, calls it over HTTP as the browser would, and checks where the
/// callback runs and that the listener stops.
/// </summary>
public class LoopbackLoginTests : EngineTest
{
    [Fact]
    public void CodeReachesTheMainThreadAndTheListenerStops()
    {
        EngineHost.Step();   // the engine's main-thread context is in place from here
        // Kept to check that the callback runs on this thread and not on the listener's.
        int mainThread = Environment.CurrentManagedThreadId;
        string code = null, state = null;
        int callbackThread = 0;
        LoopbackLogin.PreparePage();
        string redirect = LoopbackLogin.Start((c, s) => { code = c; state = s; callbackThread = Environment.CurrentManagedThreadId; });
        Assert.Matches("^http://127\\.0\\.0\\.1:\\d+/ur-login$", redirect);

        using var http = new HttpClient();
        // Any other path answers 404.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, http.GetAsync(redirect.Replace("ur-login", "other")).Result.StatusCode);
        // %2B in the query must decode to "+", so the code arrives as "abc+1".
        Task<string> page = http.GetStringAsync(redirect + "?code=abc%2B1&state=xyz");
        // The callback only runs while the engine steps, so RunUntil both steps and waits.
        Assert.True(EngineHost.RunUntil(() => code != null, 2000));
        Assert.Contains("You can close this window", page.Result);
        Assert.Equal("abc+1", code);
        Assert.Equal("xyz", state);
        Assert.Equal(mainThread, callbackThread);

        // After the first redirect the listener is stopped, so a second request fails within 2 s.
        Assert.ThrowsAny<Exception>(() => http.GetStringAsync(redirect + "?code=again").Wait(2000));
    }
}
