/*
 * Base of the tests that talk to the game server's stand-in: it starts one in-process on a free
 * port, points the client at it, runs the boot methods and creates the managers of the boot scene.
 */
using System.Reflection;
using UnityEngine;

public abstract class ServerTest : EngineTest
{
    protected readonly GameServer.Server Server;

    protected ServerTest()
    {
        Server = GameServer.Server.Start();
        ServerConfig.Use(Server.BaseUrl);
        EngineHost.RunBootMethods(typeof(API).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        Spawn<SettingsMng>();
        Spawn<ServerMng>();
        Spawn<PlayerMng>();
    }

    // The whole login a new player goes through: config, browser login, tokens, player.
    protected void Login()
    {
        ServerMng.Instance.Connect();
        Xunit.Assert.True(EngineHost.RunUntil(() => PlayerMng.Instance.Player != null, 3000), "login did not complete");
    }

    static int ActiveRequests
    {
        get { return (int)typeof(API).GetField("activeRequests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }

    // Lets the requests still running end, so the API's slots are free for the next test.
    public override void Dispose()
    {
        Server.ResponseDelayMs = 0;
        EngineHost.RunUntil(() => ActiveRequests == 0, 5000);
        Server.Stop();
        base.Dispose();
    }
}
