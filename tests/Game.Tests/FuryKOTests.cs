/*
 * The Fury KO finisher: a play through its beats on a staged layer, its settings, the fire shader
 * filter and the designer preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NewUI;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Each test builds its request with Request(). calls records the callbacks in order, and at
/// records each callback's time in ms since t0.
/// </summary>
public class FuryKOTests : EngineTest
{
    readonly List<string> calls = new List<string>();
    readonly Dictionary<string, float> at = new Dictionary<string, float>();
    float t0;
    VisualElement layer, avatar;
    Vector2 logoAtHit;

    /// <summary>
    /// Real time since t0 in milliseconds. Since t0 is set just before the request is handed to
    /// Play, 700 means 700 ms into the play.
    /// </summary>
    float Ms => (Time.realtimeSinceStartup - t0) * 1000f;

    // A 800x600 layer on an open document, with a laid-out 200x260 avatar; the logo rests at (112, 112).
    FuryKO.Request Request()
    {
        var doc = Spawn<UIDocument>();
        EngineHost.Step();
        layer = new VisualElement();
        layer.style.width = 800f;
        layer.style.height = 600f;
        avatar = new VisualElement();
        avatar.style.position = Position.Absolute;
        avatar.style.left = 500f;
        avatar.style.top = 200f;
        avatar.style.width = 200f;
        avatar.style.height = 260f;
        doc.rootVisualElement.Add(avatar);
        doc.rootVisualElement.Add(layer);
        // This second step lays out the avatar, so its worldBound is 200x260 at (500, 200) with
        // its centre at (600, 330).
        EngineHost.Step();
        var tex = new Texture2D(64, 64) { name = "logo" };
        t0 = Time.realtimeSinceStartup;
        return new FuryKO.Request
        {
            Layer = layer,
            Avatar = avatar,
            Logo = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)),
            LogoSize = 64f,
            LogoCenter = () => new Vector2(112f, 112f),
            SetLogoVisible = v => calls.Add("logo " + v),
            PlaySfx = n => { calls.Add(n); at[n] = Ms; },
            CardScale = k => { if (!calls.Contains("scale")) calls.Add("scale"); },
            Shake = (d, i, ms) => calls.Add("shake " + i + " " + ms),
            AvatarShattered = a => calls.Add("shattered"),
            OnHit = () =>
            {
                calls.Add("hit");
                at["hit"] = Ms;
                // layer[0] is the FX root. Child 4 is the logo, after back, fire, shards and
                // flash, so this captures where the logo sits at the moment of impact.
                if (layer.childCount > 0) logoAtHit = new Vector2(layer[0][4].style.left.value.value, layer[0][4].style.top.value.value);
            },
            OnDone = () => { calls.Add("done"); at["done"] = Ms; },
        };
    }

    [Fact]
    public void PlayRunsTheBeatsAndCleansUp()
    {
        var ko = new FuryKO();
        // A stageable request returns true and adds exactly one FX root to the layer.
        Assert.True(ko.Play(Request(), FuryKOSettings.LoadOrDefault()));
        Assert.Equal(1, layer.childCount);
        Assert.True(layer[0].childCount >= 7);   // back, fire, shards, flash, logo, front, tag
        // The whole play must end within 200 steps.
        Assert.True(EngineHost.RunUntil(() => !ko.Running, 200));

        // Ignite, detach, throw, impact (and the shatter after the hit stop), return, snap: each on the
        // first frame (20 ms) at or past its start in the settings.
        Assert.Equal(new[]
        {
            "logo False", "rift_perk_power_up", "scale", "rift_card_switch", "rift_vortex",
            "round_sureshot_hit", "fury_ko", "ko_call_arcade", "shattered", "shake 13 260", "hit",
            "card_hit_*", "rift_vortex_opponent", "logo True", "rift_card_pick", "logo True", "done",
        }, calls);
        var starts = new Dictionary<string, float>
        {
            { "rift_perk_power_up", 0 }, { "rift_card_switch", 300 }, { "rift_vortex", 410 }, { "hit", 700 },
            { "card_hit_*", 770 }, { "rift_vortex_opponent", 1000 }, { "rift_card_pick", 1360 }, { "done", 1660 },
        };
        // Each beat must land on the first 20 ms frame at or after its start. For example, a hit
        // start of 700 accepts 700 to 720, with 0.01 of float slack.
        foreach (var b in starts) Assert.InRange(at[b.Key], b.Value - 0.01f, b.Value + 20.01f);
        // The logo flew from its card to the avatar: at the impact it is on the avatar, by its centre.
        Assert.InRange(Vector2.Distance(logoAtHit, avatar.worldBound.center), 0f, 100f);
        // At the end the avatar is hidden and the FX root is removed from the layer.
        Assert.Equal(0f, avatar.style.opacity.value);
        Assert.Equal(0, layer.childCount);
    }

    [Fact]
    public void UnstageableRequestEndsAtOnceAndFinishStopsAPlay()
    {
        var ko = new FuryKO();
        var r = Request();
        // Without a logo the play cannot be staged. Play returns false but still calls OnHit and
        // then OnDone.
        r.Logo = null;
        Assert.False(ko.Play(r));
        Assert.Equal(new[] { "hit", "done" }, calls);

        calls.Clear();
        Assert.True(ko.Play(Request()));
        EngineHost.Run(5);
        // Finish stops the play after 5 steps. The next asserts show that hit and done still fire
        // exactly once each, the shatter still happens and the layer is emptied.
        ko.Finish();
        EngineHost.Run(5);
        Assert.False(ko.Running);
        Assert.Equal(1, calls.FindAll(c => c == "hit").Count);
        Assert.Equal(1, calls.FindAll(c => c == "done").Count);
        Assert.Contains("shattered", calls);
        Assert.Equal(0, layer.childCount);
    }

    [Fact]
    public void SettingsTotalsFileAndAutoQuality()
    {
        var s = FuryKOSettings.LoadOrDefault();
        Assert.Equal(1660, s.TotalMs);
        Assert.Equal(700, s.ImpactAtMs);
        // HitSeconds is ImpactAtMs in seconds: 700 / 1000 = 0.7.
        Assert.Equal(0.7f, FuryKO.HitSeconds(s));

        EngineHost.ResourcesRoot = Path.Combine(DataDir, "Resources");
        Directory.CreateDirectory(Path.Combine(EngineHost.ResourcesRoot, "FX"));
        // The asset overrides only IgniteMs and QualityLevel. The total rises from 1660 to 1860,
        // so the default ignite is 300 ms, which matches the rift_card_switch start.
        File.WriteAllText(Path.Combine(EngineHost.ResourcesRoot, "FX", "FuryKOSettings.asset"), "{\"IgniteMs\": 500, \"QualityLevel\": \"Low\"}");
        var asset = FuryKOSettings.LoadOrDefault();
        Assert.Equal(1860, asset.TotalMs);
        // An explicit QualityLevel sets Active whatever the platform is.
        Assert.Equal(FuryKOSettings.Quality.Low, asset.Active);

        try
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
            // With no QualityLevel, Active follows the platform: Linux player gives High, Android
            // gives Standard and WebGL gives Low. Application.platform is static and is restored
            // in the finally block.
            Assert.Equal(FuryKOSettings.Quality.High, s.Active);
            Application.platform = RuntimePlatform.Android;
            Assert.Equal(FuryKOSettings.Quality.Standard, s.Active);
            Application.platform = RuntimePlatform.WebGLPlayer;
            Assert.Equal(FuryKOSettings.Quality.Low, s.Active);
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    // The fire shader is probed once per run of the program; this puts the probe back to its start.
    static void FreshFireProbe()
    {
        // The probe's static shader and failed fields are cleared by reflection, so the next Play
        // loads the shader again.
        Type fire = typeof(FuryKO).Assembly.GetType("NewUI.FuryKOFire");
        fire.GetField("shader", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        fire.GetField("failed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    /// <summary>
    /// Lists the custom filter names on an element, or "none" when it has no filter.
    /// </summary>
    static string Filter(VisualElement e) =>
        e.style.filter.value == null ? "none" : string.Join(",", e.style.filter.value.ConvertAll(f => f.customDefinition.filterName));

    [Fact]
    public void FireFiltersWhenTheShaderLoadsAndPaintedFireWhenNot()
    {
        var ko = new FuryKO();
        try
        {
            // No shader in Resources: no filter, and the trail is painted in fire colours (red first).
            FreshFireProbe();
            // An empty data folder as the Resources root means the fire shader cannot be loaded.
            EngineHost.ResourcesRoot = DataDir;
            Assert.True(ko.Play(Request()));
            VisualElement fx = layer[0];
            Assert.Equal("none none", Filter(fx[1]) + " " + Filter(fx[2]));
            EngineHost.Run(40);
            // After 40 steps the trail's last paint uses the red fire colour.
            Assert.Contains("fillColor=rgba(0.82, 0.08, 0, ", string.Join(" ", fx[1].LastPaint.Ops));

            // The shader loads: the fire layer burns with the flames pass, the shards with the burn
            // pass, and the trail is a white fuel mask for the shader to colour.
            FreshFireProbe();
            // With the Resources root back to null, the shader loads, as the expected filters
            // show.
            EngineHost.ResourcesRoot = null;
            Assert.True(ko.Play(Request()));
            fx = layer[0];
            Assert.Equal("ur-fury-flames ur-fury-burn", Filter(fx[1]) + " " + Filter(fx[2]));
            EngineHost.Run(40);
            string ops = string.Join(" ", fx[1].LastPaint.Ops);
            Assert.Contains("fillColor=rgba(1, 1, 1, ", ops);
            Assert.DoesNotContain("fillColor=rgba(0.82, 0.08, 0, ", ops);
        }
        finally { FreshFireProbe(); }
    }

    [Fact]
    public void PreviewPlaysOnTheStageWithoutAHudAndOnTheHudsCards()
    {
        var log = new List<string>();
        Application.LogCallback onLog = (text, stack, type) => log.Add(text);
        // Log messages are captured to check what the preview reports. The handler is removed in
        // the finally block.
        Application.logMessageReceived += onLog;
        try
        {
            // With no combat HUD, the preview builds its own stage document and an UltraFinisher.
            FuryKO.Preview();
            EngineHost.Run(10);
            string dump = UIDump.DumpOpenDocuments();
            Assert.Contains("VisualElement #ultra-finisher-stage", dump);
            int frames = 10;
            while (UnityEngine.Object.FindObjectOfType<UltraFinisher>() != null && frames < 200) { EngineHost.Step(); frames++; }
            // Counting starts at the 10 steps already run. The total time must fall between 1.66 s
            // (the 1660 ms of TotalMs) and 100 ms past it.
            Assert.InRange(frames * EngineHost.FrameStep, 1.66f, 1.76f);
            Assert.Equal(new[] { "[UltraFinisher] Preview stage: Fury KO left on right", "[UltraFinisher] Preview stage done" }, log);
            // Once the preview ends, no document is left open.
            Assert.Equal("", UIDump.DumpOpenDocuments());

            var hudObject = new GameObject("HUD");
            hudObject.AddComponent<UIDocument>();
            var hud = hudObject.AddComponent<CombatHUDUITKView>();
            EngineHost.Run(2);
            // After two steps the new HUD has registered itself as CombatHUDUITKView.Instance.
            Assert.Same(hud, CombatHUDUITKView.Instance);
            // With the HUD present, this preview plays on the HUD's fx-layer and spawns no
            // UltraFinisher.
            FuryKO.Preview(null, true);
            EngineHost.Run(10);
            Assert.Null(UnityEngine.Object.FindObjectOfType<UltraFinisher>());
            var fxLayer = hudObject.GetComponent<UIDocument>().rootVisualElement.Q("fx-layer");
            Assert.Equal(1, fxLayer.childCount);
            // 80 more steps (90 in all) take the play past its end, and the fx-layer is emptied.
            EngineHost.Run(80);
            Assert.Equal(0, fxLayer.childCount);
        }
        finally { Application.logMessageReceived -= onLog; }
    }
}
