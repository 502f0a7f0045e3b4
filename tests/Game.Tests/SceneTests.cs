/*
 * The boot scene's small behaviours: parallax layers, the UI camera hookup, main-thread dispatch,
 * the scene init pass and the analytics entry points.
 */
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Spawns boot-scene behaviours one test at a time, sets their inputs, steps the engine and asserts
/// the effects on transforms, cameras, init counts and queued calls.
/// </summary>
public class SceneTests : EngineTest
{
    [Fact]
    public void ParallaxLayersFollowThePointer()
    {
        var layer1 = new GameObject("l1").transform;
        var layer2 = new GameObject("l2").transform;
        layer2.localPosition = new Vector3(0f, 5f, 1f);
        ParallaxObject parallax = Spawn<ParallaxObject>();
        parallax.layers = new[] { layer1, layer2 };
        EngineHost.MoveMouse(Screen.width, 0f);   // right edge: posX 1
        EngineHost.Run(2);

        // Each layer's offset grows with its place in the array: with the pointer at posX 1, the
        // first layer moves -0.01 and the second -0.02 on x, while y keeps its 5.
        Assert.Equal(-0.01f, layer1.localPosition.x, 4);
        Assert.Equal(-0.02f, layer2.localPosition.x, 4);
        Assert.Equal(5f, layer2.localPosition.y);

        parallax.gameObject.SetActive(false);
        EngineHost.MoveMouse(0f, 0f);
        EngineHost.Run(2);
        // Once the object is inactive, moving the pointer back to the left edge leaves the layer
        // at -0.02.
        Assert.Equal(-0.02f, layer2.localPosition.x, 4);
    }

    [Fact]
    public void UiCameraIsPublishedAndAttachedToCanvases()
    {
        Camera camera = Spawn<Camera>("UICamera");
        camera.gameObject.AddComponent<CameraUI>();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<AttachCamera>();
        // A single step lets CameraUI publish its camera as Instance and lets AttachCamera set it
        // as the canvas's worldCamera.
        EngineHost.Step();

        Assert.Same(camera, CameraUI.Instance);
        Assert.Same(camera, canvas.GetComponent<Canvas>().worldCamera);
    }

    /// <summary>
    /// Counts its Init calls, which shows how many times InitMng reached it.
    /// </summary>
    sealed class Initialised : MonoBehaviour, IInit
    {
        public int Inits;
        public void Init() { Inits++; }
    }

    [Fact]
    public void SceneInitAndMainThreadDispatch()
    {
        Initialised active = Spawn<Initialised>();
        Initialised inactive = Spawn<Initialised>();
        inactive.gameObject.SetActive(false);
        MainThreadManager main = Spawn<MainThreadManager>();
        EngineHost.Step();
        Spawn<InitMng>();
        EngineHost.Step();
        Assert.Equal(1, active.Inits);
        // InitMng reaches the inactive object too, and calls Init once on each object.
        Assert.Equal(1, inactive.Inits);

        int ranOn = 0;
        // The action is enqueued from a pool thread and the Wait returns before it has run; it
        // runs on the next Step, on the test's own thread.
        Task.Run(() => main.CallQueue.Enqueue(() => ranOn = System.Environment.CurrentManagedThreadId)).Wait();
        int thisThread = System.Environment.CurrentManagedThreadId;
        Assert.Equal(0, ranOn);
        EngineHost.Step();
        Assert.Equal(thisThread, ranOn);
    }
}
