/*
 * Holds every tunable of the FURY KO cutscene in one ScriptableObject, with defaults in the field
 * initialisers. LoadOrDefault loads the asset from Resources and falls back to a fresh instance
 * with those defaults. The phase durations run in sequence, and TotalMs and ImpactAtMs are derived
 * from them. Active turns the Auto quality setting into a concrete level from the device's
 * capabilities. The sound fields hold names for SoundMng, and an empty name means silence.
 */
using UnityEngine;

// ============================================================================
// FuryKOSettings — the FURY KO cutscene's tunables in one asset
// (Resources/FX/FuryKOSettings).
//
// The cutscene the player remembers: his logo catches fire on his card, the
// card tears itself off mid-air, the flaming logo is hurled at the opponent
// and struts it on his chest like a blazing brand, the avatar crackles and
// reddens, the avatar's image bursts into embers and ash, the clap and the
// "K.O." call land with a shake and a fireball at the point of impact, then the
// logo flies back and the last fires die out.
// Every duration, flight curve, ember count and clue is here, where a designer
// can reach it.
// ============================================================================
[CreateAssetMenu(menuName = "Urban Rivals/Fury KO Settings", fileName = "FuryKOSettings")]
public class FuryKOSettings : ScriptableObject
{
    /// <summary>
    /// Auto is resolved at read time by Active; any other value is used as it stands.
    /// </summary>
    public enum Quality { Auto, Low, Standard, High }

    [Header("VFX level")]
    public Quality QualityLevel = Quality.Auto;

    /// <summary>
    /// With Auto, a device that lacks rich motion or isn't a capable device gets Low; otherwise
    /// desktop-class hardware gets High and everything else gets Standard.
    /// </summary>
    public Quality Active
    {
        get
        {
            if (QualityLevel != Quality.Auto)
                return QualityLevel;

            if (!NewUI.QualityTier.RichMotion || !NewUI.DimensionalTransitionManager.CapableDevice)
                return Quality.Low;

            return NewUI.QualityTier.DesktopClass ? Quality.High : Quality.Standard;
        }
    }

    // ---------------- Phases ----------------

    [Header("Phases (ms)")]
    [Tooltip("The logo catches fire on the card.")]
    [Range(0f, 700f)] public int IgniteMs = 300;
    [Tooltip("White hot, it tears itself off the card.")]
    [Range(0f, 400f)] public int DetachMs = 110;
    /// <summary>
    /// The range attributes take float bounds, but the fields are ints, so the inspector sliders
    /// step in whole milliseconds.
    /// </summary>
    [Range(120f, 800f)] public int ThrowMs = 290;
    [Tooltip("The whole impact phase, the hit-stop included.")]
    [Range(80f, 900f)] public int ImpactMs = 300;
    /// <summary>
    /// HitStopMs runs inside ImpactMs and is not added separately to TotalMs, so it should stay at
    /// or below ImpactMs.
    /// </summary>
    [Tooltip("The meteor stops dead on the avatar for this long: the weight of the blow.")]
    [Range(0f, 200f)] public int HitStopMs = 70;
    [Range(150f, 900f)] public int ReturnMs = 360;
    [Tooltip("Back on its card: the last flames die down.")]
    [Range(60f, 700f)] public int ExtinguishMs = 300;

    /// <summary>
    /// With the defaults, 300 + 110 + 290 + 300 + 360 + 300 gives 1660 ms.
    /// </summary>
    public int TotalMs => IgniteMs + DetachMs + ThrowMs + ImpactMs + ReturnMs + ExtinguishMs;

    /// <summary>
    /// This is the offset from the start at which the impact phase begins; with the defaults, 300 +
    /// 110 + 290 gives 700 ms.
    /// </summary>
    public int ImpactAtMs => IgniteMs + DetachMs + ThrowMs;

    // ---------------- Paths ----------------

    [Header("Paths")]
    [Range(0f, 0.6f)] public float ThrowCurvature = 0.12f;
    [Range(0f, 0.9f)] public float ReturnCurvature = 0.36f;

    [Tooltip("How far the meteor carries on past the avatar after the hit, as a " +
             "share of the distance.")]
    [Range(0f, 0.5f)] public float Overshoot = 0.12f;

    [Tooltip("Progress along the throw: a brutal, accelerating launch.")]
    public AnimationCurve ThrowEase  = new AnimationCurve(
        new Keyframe(0f, 0f, 0.2f, 0.2f), new Keyframe(1f, 1f, 2.6f, 2.6f));
    public AnimationCurve ReturnEase = new AnimationCurve(
        new Keyframe(0f, 0f, 1.6f, 1.6f), new Keyframe(1f, 1f, 0.2f, 0.2f));

    // ---------------- The logo ----------------

    [Header("Logo")]
    [Tooltip("The flying logo is never smaller than this on the HUD, in points.")]
    public float MinLogoSize = 64f;
    [Range(1f, 3f)] public float MaxLogoScale = 1.8f;
    [Tooltip("Turns made by the meteor on the way out.")]
    [Range(0f, 10f)] public float ThrowTurns = 3.2f;
    [Range(0f, 6f)] public float ReturnTurns = 1.5f;
    public float ReliefOffset = 4f;

    [Tooltip("How much the logo shakes while it catches fire, in points.")]
    public float IgniteVibration = 2.6f;
    [Tooltip("How white hot the logo's face gets in flight (0: its own colours).")]
    [Range(0f, 1f)] public float Incandescence = 0.55f;

    // ---------------- The fire ----------------

    [Header("Fire shader")]
    [Tooltip("0 a red fire, 1 white hot.")]
    [Range(0f, 1f)] public float Temperature = 0.55f;
    [Range(0f, 2f)] public float Intensity = 1.1f;
    [Range(0f, 2f)] public float Turbulence = 1.05f;
    [Tooltip("How fast the tongues run along the wind.")]
    [Range(0.2f, 10f)] public float FlameSpeed = 4f;
    [Tooltip("How far the flames reach from the logo at rest, as a share of its size.")]
    [Range(0.1f, 2f)] public float FlameLength = 0.7f;
    [Tooltip("How much longer they grow in flight, at full speed.")]
    [Range(0f, 4f)] public float SpeedStretch = 1.6f;
    [Tooltip("The heat shimmer of the fire itself, in noise cells.")]
    [Range(0f, 2f)] public float Distortion = 0.55f;
    [Tooltip("A noise cell, as a share of the logo's size: smaller is a busier fire.")]
    [Range(0.05f, 0.6f)] public float NoiseScale = 0.2f;

    [Header("Meteor trail")]
    [Tooltip("How long a stretch of the path the trail keeps, in ms.")]
    [Range(0f, 500f)] public int TrailMs = 220;
    [Tooltip("The trail's width at the meteor, as a share of the logo's size.")]
    [Range(0f, 1.6f)] public float TrailWidth = 0.95f;

    // ---------------- Combustion ----------------

    [Header("Combustion (the avatar's fragments)")]
    [Range(2f, 40f)] public int Fragments = 16;
    public float FragmentSpeed = 330f;
    public float FragmentGravity = 260f;
    [Tooltip("How long a fragment takes to burn away, in ms.")]
    [Range(200f, 2000f)] public int BurnMs = 760;
    [Tooltip("Width of the burning front.")]
    [Range(0.02f, 0.5f)] public float BurnEdge = 0.16f;
    [Tooltip("How dark the charred band goes.")]
    [Range(0f, 1f)] public float Char = 0.7f;

    [Header("Embers")]
    [Tooltip("Number of embers, as a factor.")]
    [Range(0f, 3f)] public float EmberAmount = 1f;
    [Tooltip("How fast an ember loses its speed (per second).")]
    [Range(0f, 10f)] public float EmberDrag = 2.4f;
    [Tooltip("How hard the heat lifts an ember, in points per second squared.")]
    public float EmberBuoyancy = 220f;
    [Range(150f, 1500f)] public int EmberLifeMs = 650;

    // ---------------- Impact ----------------

    [Header("Blast")]
    [Tooltip("The fireball's reach, as a factor of the avatar's size.")]
    [Range(0.5f, 4f)] public float BlastRadius = 1.5f;
    [Tooltip("How long the fireball burns, in ms.")]
    [Range(100f, 1200f)] public int BlastMs = 520;
    [Range(0.5f, 4f)] public float FlashSize = 1.9f;

    [Tooltip("Screen shake along the blow, in points (0 for none).")]
    public float ShakeIntensity = 13f;
    [Range(0f, 800f)] public int ShakeMs = 260;

    // ---------------- FURY ----------------

    [Header("FURY")]
    [Tooltip("The FURY! tag that pops over the logo as it catches fire.")]
    public bool ShowFuryTag = true;

    // ---------------- Sound ----------------

    [Header("Sounds (SoundMng names; empty for silence)")]
    public string SfxIgnite   = "rift_perk_power_up";
    public string SfxDetach   = "rift_card_switch";
    public string SfxSpin     = "rift_vortex";
    public string SfxImpact   = "round_sureshot_hit";
    [Tooltip("The FURY KO's own sound, on the impact. Silent until a sound of that name is in SoundDB.")]
    public string SfxFuryImpact = "fury_ko";
    [Tooltip("The arcade K.O. call, on the impact.")]
    public string SfxCall     = "ko_call_arcade";
    public string SfxShatter  = "card_hit_*";
    public string SfxReturn   = "rift_vortex_opponent";
    public string SfxSnap     = "rift_card_pick";

    public static FuryKOSettings LoadOrDefault()
    {
        // The path is relative to a Resources folder, without an extension.
        var s = Resources.Load<FuryKOSettings>("FX/FuryKOSettings");
        // When the asset is missing, the fallback is an in-memory instance that carries only the
        // field defaults and is never saved as an asset.
        return s != null ? s : CreateInstance<FuryKOSettings>();
    }

    /// <summary>
    /// Shows up in the asset's inspector context menu; it passes this asset's own values straight
    /// to the preview.
    /// </summary>
    [ContextMenu("Preview (Play mode)")]
    private void PreviewFromInspector()
    {
        NewUI.FuryKO.Preview(this, false, false, null);
    }
}
