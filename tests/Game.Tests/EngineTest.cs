/*
 * Base of the tests that run the game's code on the engine stand-in: the engine is static, so
 * tests run one at a time, each on a fresh engine with its own save folder.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "ur-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        EngineHost.Reset();
        // The game's service registry is static too: each test registers what it uses.
        ((System.Collections.IDictionary)typeof(Services).GetField("registered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        EngineHost.DataPath = DataDir;
        EngineHost.ResourcesRoot = null;
    }

    protected static T Spawn<T>(string name = null) where T : Component
    {
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    protected static string RepoPath(params string[] parts)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, Path.Combine(parts));
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
