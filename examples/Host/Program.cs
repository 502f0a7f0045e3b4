/*
 * The host's part, as the Unity player would do it: runs the game's boot methods, creates the boot
 * scene's objects, and runs frames. The game itself then boots from GameMng.OnEnable. Without a
 * UR_SERVER_URL setting it starts the game server's stand-in in-process and plays a new player.
 *
 *   dotnet run --project examples/Host -- [screen] [--key Escape] [--seconds 10]
 *
 * It prints the log as it goes and, at the end, the text dump of every open UI document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

static class Program
{
    static GameServer.Server server;

    // The screens that can be opened by name, as loading their scene would. "progressed" stands for
    // a fight that progresses missions, through the in-process server stand-in's test hook.
    static readonly Dictionary<string, Action> Screens = new Dictionary<string, Action>
    {
        { "missions", () => View.Open<MissionsView>() },
        { "furyko", () => NewUI.FuryKO.Preview() },
        { "progressed", () =>
            {
                if (server == null) { Debug.LogError("[Host] progressed needs the in-process server"); return; }
                server.ProgressMission(111, 1);
                server.ProgressMission(101, 2);
                server.ProgressMission(171, 1);
            } },
        { "objectives", () =>
            {
                EngineHost.RunUntil(() => MissionsProgressMng.Instance.Objectives != null, 500);
                ProgressedMissionsUITKView.Instance.ShowObjectiveList();
            } },
        { "contract", () => ContractHandler.Refresh(() => ProgressedMissionsUITKView.Instance.ShowContractTasks(ContractHandler.Last)) },
        { "formatinfos", () => UR.Game.Screens.FormatInfos.DeckFormat.Load(1, FormatInfosUITKView.Instance.Show) },
        { "grades", () =>
            {
                EngineHost.RunUntil(() => CardsDB.Instance != null, 500);
                NewUI.GradesModal.Show(PlayerMng.Instance.Player);
            } },
    };

    // A boot scene object beside its UI document, with the serialized fields its scene sets.
    static T SceneView<T>(float sortingOrder) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        UIDocument document = go.AddComponent<UIDocument>();
        document.sortingOrder = sortingOrder;
        T view = go.AddComponent<T>();
        typeof(T).GetField("document", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, document);
        typeof(T).GetField("themeStyleSheet", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, Resources.Load<StyleSheet>("UITK/Theme"));
        return view;
    }

    static int Main(string[] args)
    {
        string screen = null, key = null;
        float seconds = 10f;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--key") key = args[++i];
            else if (args[i] == "--seconds") seconds = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
            else screen = args[i];
        }

        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UR_SERVER_URL")))
        {
            server = GameServer.Server.Start();
            ServerConfig.Use(server.BaseUrl);
            EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "ur-host-" + Guid.NewGuid().ToString("N"));
        }
        Debug.Log("[Host] server " + ServerConfig.SERVER_URL);
        Services.Register<IDiscordSocial>(new DiscordClient.ChatClient());

        Assembly game = typeof(GameMng).Assembly;
        EngineHost.RunBootMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
        var uiCamera = new GameObject("UICamera");
        uiCamera.AddComponent<Camera>();
        uiCamera.AddComponent<CameraUI>();
        foreach (Type manager in new[] { typeof(SettingsMng), typeof(ServerMng), typeof(PlayerMng), typeof(ScenesMng), typeof(BattleMng),
            typeof(MainThreadManager), typeof(KeyboardMng), typeof(MissionsProgressMng), typeof(FirebaseMng), typeof(NewUI.HomeToastView), typeof(InitMng), typeof(GameMng) })
            new GameObject(manager.Name).AddComponent(manager);
        SceneView<ProgressedMissionsUITKView>(60f);
        SceneView<FormatInfosUITKView>(50f);
        EngineHost.RunBootMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);

        if (!EngineHost.RunUntil(() => PlayerMng.Instance.Player != null, 5000))
            Debug.LogError("[Host] the player did not log in");
        if (screen != null)
        {
            if (!Screens.TryGetValue(screen, out Action open)) { Debug.LogError("[Host] unknown screen " + screen + "; known: " + string.Join(", ", Screens.Keys)); return 2; }
            Debug.Log("[Host] opening " + screen);
            open();
        }
        int frames = (int)(seconds / EngineHost.FrameStep);
        EngineHost.RunUntil(() => false, frames / 2);
        if (key != null)
        {
            Debug.Log("[Host] pressing " + key);
            EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), key));
        }
        EngineHost.RunUntil(() => false, frames / 2);

        Console.WriteLine();
        Console.WriteLine("=== Open UI documents ===");
        Console.WriteLine(UIDump.DumpOpenDocuments());
        EngineHost.Quit();
        server?.Stop();
        return 0;
    }
}
