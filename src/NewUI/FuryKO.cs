/*
 * Stages a one-shot knockout animation on a UI Toolkit layer. Play checks the Request, derives the
 * throw geometry and beat lengths from the settings, builds a stack of absolutely positioned child
 * elements on the caller's layer, and schedules Tick on every scheduler update. Tick turns real
 * time since Play into milliseconds. Step uses that time to pick the beat, pose the logo, spawn
 * embers, trail points and speed lines, and mark the painted layers dirty. The
 * generateVisualContent callbacks then draw from that shared state. The impact, shatter, detach,
 * throw, return and snap each fire once, guarded by flags. Finish is the single exit: it stops the
 * schedule, raises OnHit and OnDone once each, restores the logo and card scale, and removes the
 * layer.
 */
using System;
using System.Collections.Generic;
using UI.Foundation;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    /// <summary>
    /// The Legendary KO: the winning clan's logo ignites on its card, is thrown at the defeated card, shatters its avatar into burning shards and flies back home.
    ///
    /// The flames come from FuryKOFire's shaders on the fire and shard layers when the quality allows it; otherwise the trail, blast and shards are painted in fire colors.
    /// </summary>
    public sealed class FuryKO
    {
        /// <summary>
        /// Everything the caller supplies for one play. Play refuses to stage it and raises OnHit
        /// and OnDone at once when the layer or avatar has no panel, the logo or its center
        /// callback is missing, or the avatar is under 1 unit wide.
        /// </summary>
        public sealed class Request
        {
            /// <summary>The layer the effect is staged on; all positions are in its local space.</summary>
            public VisualElement Layer;

            /// <summary>The winning clan's logo.</summary>
            public Sprite Logo;

            /// <summary>The logo's center in the local layout space of Layer (re-read each frame).</summary>
            public Func<Vector2> LogoCenter;

            /// <summary>
            /// The resting logo's size in layer units. sBig scales it by MaxLogoScale with
            /// MinLogoSize as a floor, and s0 is the factor that shrinks sBig back to it.
            /// </summary>
            public float LogoSize;

            /// <summary>Hides and restores the resting logo while its animated copy is on the layer.</summary>
            public Action<bool> SetLogoVisible;

            /// <summary>The defeated card's avatar (already laid out and visible).</summary>
            public VisualElement Avatar;

            /// <summary>The winning clan's colors.</summary>
            public Color[] Tint;

            /// <summary>Optional: sets the staging card's scale; restored to 1 when over.</summary>
            public Action<float> CardScale;

            /// <summary>Optional: a shake of the whole stage (direction, intensity, duration in ms).</summary>
            public Action<Vector2, float, int> Shake;

            /// <summary>Optional: plays the effect's sounds by name.</summary>
            public Action<string> PlaySfx;

            /// <summary>Called when the avatar disappears; the caller may cover the card.</summary>
            public Action<VisualElement> AvatarShattered;

            /// <summary>
            /// Lowers High quality to Standard and skips the detach flash. It also makes the impact
            /// flash smaller, shorter and more orange, and scales every flash's opacity by 0.6.
            /// </summary>
            public bool ReduceFlashes;

            /// <summary>
            /// Raised once per play: at the impact, or from Finish if the play ends before the
            /// impact.
            /// </summary>
            public Action OnHit;
            /// <summary>
            /// Raised once per play when it ends, including when Play cannot start.
            /// </summary>
            public Action OnDone;
            /// <summary>
            /// Gates both the caller's Shake callback and the translate shake that ApplyShake puts
            /// on the effect layer.
            /// </summary>
            public bool AllowShake = true;
        }

        /// <summary>
        /// Settings of the current play: the argument given to Play, or LoadOrDefault when it is
        /// null.
        /// </summary>
        private FuryKOSettings s;
        /// <summary>
        /// The quality actually used. It may sit below the settings' Active level because of
        /// ReduceFlashes.
        /// </summary>
        private FuryKOSettings.Quality q;
        /// <summary>
        /// The current request. It stays set after the play ends, which lets Finish tell a finished
        /// play from one never started.
        /// </summary>
        private Request r;
        /// <summary>
        /// Kept across plays: Play calls Restart on it each time, and only Dispose releases it.
        /// </summary>
        private readonly FuryKOFire fire = new FuryKOFire();

        // Elements of the current play.
        private VisualElement fx, back, fireEl, shardsEl, flashEl, front;
        /// <summary>
        /// The animated logo is a root centered on its position by a -50% translate. It holds four
        /// stacked copies of the sprite (shadow, red rim, white face, hot-white heat) whose
        /// opacities ApplyLogo drives.
        /// </summary>
        private VisualElement logoRoot, shadowEl, rimEl, faceEl, heatEl;
        private Label furyTag;
        /// <summary>
        /// Non-null from a successful Play until Finish pauses and clears it. Running and Finish
        /// both test it.
        /// </summary>
        private IVisualElementScheduledItem tick;
        /// <summary>
        /// Whether the flame and burn shaders took hold. When false, DrawFuel and DrawShards paint
        /// the fire colors themselves.
        /// </summary>
        private bool flames, burns;

        /// <summary>
        /// Real time at Play, so the timeline runs on unscaled time and ignores Time.timeScale.
        /// </summary>
        private float t0;
        /// <summary>
        /// Milliseconds since Play at this tick and the previous one. The draw callbacks read nowMs
        /// rather than taking a time argument.
        /// </summary>
        private float nowMs, prevMs;

        // Trajectory (ignite, detach, throw, hit stop and overshoot, return, snap and extinguish).
        private Vector2 home, target, dir, nrm, detachEnd, overshootEnd;
        /// <summary>
        /// side is +1 when the throw heads right and -1 otherwise. Multiplied with nrm it bows
        /// horizontal throws the same way on screen. For dir (1,0), nrm*side is (0,1); for dir
        /// (-1,0), nrm is (0,-1) and side is -1, which again gives (0,1).
        /// </summary>
        private float side, dist, angle;
        /// <summary>
        /// Average throw speed in layer units per second. Step compares the current speed with it
        /// to stretch the flames.
        /// </summary>
        private float throwSpeed;
        /// <summary>
        /// avatarRect is the avatar in fx space. fireRect and shardsRect are the quads of the fire
        /// and shard layers; their draw callbacks subtract the quads' positions to get local
        /// coordinates.
        /// </summary>
        private Rect avatarRect, fireRect, shardsRect;
        /// <summary>
        /// pos is the logo center this tick and prevPos the center last tick. vel is derived from
        /// the two in Step and feeds the wind and the shed embers.
        /// </summary>
        private Vector2 pos, prevPos, vel;
        private float logoFuel;               // strength of the logo's own fuel glow on the fire layer (0..1)
        /// <summary>
        /// Multiplies sBig to size the fuel glow quad drawn under the logo on the fire layer.
        /// </summary>
        private float logoFuelScale = 1f;

        // Impact events, each on its own clock.
        private float blastAt = -1f, explodeAt = -1f, shockAt = -1f, snapRingAt = -1f;
        private float tagAt = -1f;             // the "Fury!" tag shown during the ignite
        private Vector2 wind = Vector2.down;   // the flames' wind, smoothed
        /// <summary>
        /// These four lists are cleared at every Play so a reused instance starts empty.
        /// </summary>
        private readonly List<TrailPoint> trail = new List<TrailPoint>();
        private readonly List<Ember> embers = new List<Ember>();
        private readonly List<Line> speedLines = new List<Line>();
        private readonly List<Shard> shards = new List<Shard>();
        private float[] blastJag, shockJag;   // one irregularity per spike of the star and the shockwave
        /// <summary>
        /// Texture the avatar shards sample. It stays null when the avatar has no background image,
        /// and those shards are then drawn with tint only.
        /// </summary>
        private Texture shardTex;
        /// <summary>
        /// Timestamps that throttle ember, speed line and ash spawning to a minimum spacing in ms.
        /// </summary>
        private float lastEmberMs, lastLineMs, lastAshMs;

        // Camera shake and the flash.
        private float flashAt = -1f;
        /// <summary>
        /// Length of the running flash in ms.
        /// </summary>
        private float flashMs;
        /// <summary>
        /// -1 while no shake is running. OnImpact sets it and ApplyShake clears it after ShakeMs.
        /// </summary>
        private float shakeAt = -1f;

        // Beat boundaries.
        private int I, D, T, M, H, R, X;
        /// <summary>
        /// hitDone records that OnHit was raised, so Finish does not raise it again. finished stops
        /// Tick and makes Running false.
        /// </summary>
        private bool hitDone, finished;
        /// <summary>
        /// One-shot guards, each making its beat's sounds, flashes and bursts happen once per play.
        /// </summary>
        private bool logoBack, impactBuilt, shattered, detached, threw, returned;
        /// <summary>
        /// The avatar's top border color, or clear when the border is thinner than 0.5. A clear
        /// frame color means no frame shards are built.
        /// </summary>
        private Color frameColor;
        /// <summary>
        /// sBig is the logo's largest drawn size and the layout size of logoRoot. s0 is the scale
        /// that shows it at its resting size.
        /// </summary>
        private float sBig, s0;
        /// <summary>
        /// Beat starts as running sums. For example, I=300, D=200 and T=350 put the impact at 850
        /// ms. With M=400, R=500 and X=300 the return starts at 1250, the snap at 1750, and the
        /// play ends at 2050.
        /// </summary>
        private int ImpactAt => I + D + T;
        private int ReturnAt => ImpactAt + M;
        private int SnapAt => ReturnAt + R;
        private int EndAt => SnapAt + X;

        static readonly Color White = Color.white;
        /// <summary>
        /// Fire palette shared by the trail, blast, embers and the shard fade when the shaders are
        /// off.
        /// </summary>
        static readonly Color HotWhite = new Color(1f, 0.97f, 0.82f);
        static readonly Color Yellow = new Color(1f, 0.82f, 0.1f);
        static readonly Color Orange = new Color(1f, 0.42f, 0f);
        static readonly Color Red = new Color(0.82f, 0.08f, 0f);
        static readonly Color DarkRed = new Color(0.24f, 0.02f, 0f);

        /// <summary>
        /// True only between a successful Play and Finish.
        /// </summary>
        public bool Running => tick != null && !finished;
        /// <summary>
        /// Static conversions of settings totals from ms to seconds, usable before any play exists.
        /// </summary>
        public static float HitSeconds(FuryKOSettings set) { return set.ImpactAtMs / 1000f; }
        public static float TotalSeconds(FuryKOSettings set) { return set.TotalMs / 1000f; }

        // -- Play ------------------------------------------------------------

        public bool Play(Request request, FuryKOSettings settings = null)
        {
            // Ending any running play first raises its pending OnHit and OnDone and removes its
            // elements, before the fields are reset for the new one.
            Finish();
            r = request;
            s = settings != null ? settings : FuryKOSettings.LoadOrDefault();
            q = s.Active;
            if (r != null && r.ReduceFlashes && q == FuryKOSettings.Quality.High) q = FuryKOSettings.Quality.Standard;
            finished = false;
            hitDone = false;
            // Every one-shot flag, event clock and throttle is reset so a reused instance replays
            // from scratch.
            logoBack = impactBuilt = shattered = detached = threw = returned = false;
            trail.Clear(); embers.Clear(); speedLines.Clear(); shards.Clear();
            blastAt = explodeAt = shockAt = snapRingAt = tagAt = flashAt = shakeAt = -1f;
            lastEmberMs = lastLineMs = lastAshMs = 0f;
            logoFuel = 0f; logoFuelScale = 1f;
            wind = Vector2.down; vel = Vector2.zero;

            // An avatar narrower than 1 unit counts as not laid out, since the shards and the
            // target are built from its world bounds.
            if (r == null || r.Layer == null || r.Layer.panel == null || r.Logo == null || r.LogoCenter == null ||
                r.Avatar == null || r.Avatar.panel == null || r.Avatar.worldBound.width < 1f)
            {
                // No stage to play on: still report the hit and the end.
                finished = true; r?.OnHit?.Invoke(); r?.OnDone?.Invoke(); return false;
            }

            // M is raised to at least H + 40 so the overshoot that follows the hit stop always has
            // some time.
            I = s.IgniteMs; D = s.DetachMs; T = s.ThrowMs; M = Mathf.Max(s.ImpactMs, s.HitStopMs + 40); H = s.HitStopMs; R = s.ReturnMs; X = s.ExtinguishMs;

            // Must come before the geometry, since the rects are converted into fx's local space.
            BuildElements();
            // Geometry in the effect layer's local space.
            avatarRect = fx.WorldToLocal(r.Avatar.worldBound);
            target = avatarRect.center;
            // If LogoCenter throws or returns NaN, the logo starts on the target itself; the throw
            // distance is then clamped to 1 below.
            home = SafeHome(target);
            pos = prevPos = home;
            // Example: LogoSize 64, MaxLogoScale 2 and MinLogoSize 96 give sBig 128 and s0 0.5.
            // The clamp keeps s0 between 0.1 and 1 even if the logo is larger than sBig.
            sBig = Mathf.Max(r.LogoSize * s.MaxLogoScale, s.MinLogoSize);
            s0 = Mathf.Clamp(r.LogoSize / sBig, 0.1f, 1f);

            Vector2 a = target - home;
            // The clamp to 1 keeps dir finite when home and target coincide.
            dist = Mathf.Max(1f, a.magnitude);
            dir = a / dist;
            // Left-hand perpendicular of dir. The throw and return curves bow along it.
            nrm = new Vector2(-dir.y, dir.x);
            side = dir.x >= 0f ? 1f : -1f;
            detachEnd = home;
            // The point past the target where the overshoot ends, Overshoot times the throw
            // distance further along dir.
            overshootEnd = target + dir * s.Overshoot * dist;
            // Example: dist 600 and T 350 ms give about 1714 units per second. The 0.05 s floor
            // caps the speed when T is near zero.
            throwSpeed = dist / Mathf.Max(0.05f, T / 1000f);

            var avatarStyle = r.Avatar.resolvedStyle;
            frameColor = avatarStyle.borderTopWidth > 0.5f ? avatarStyle.borderTopColor : Color.clear;

            // Both calls need sBig and dist. LayoutFire also reads avatarRect, dir, nrm and side,
            // so it must follow the geometry above.
            SizeLogo();
            LayoutFire();

            // Hide the resting logo while the animated copy is on the layer.
            r.SetLogoVisible?.Invoke(false);

            // Time zero for the play; Tick measures every beat from here.
            t0 = Time.realtimeSinceStartup;
            nowMs = prevMs = 0f;
            fire.Restart();
            Sfx(s.SfxIgnite);
            // Every(0) runs Tick on each scheduler update of the panel for as long as fx stays
            // attached.
            tick = fx.schedule.Execute(Tick).Every(0);
            // Running the first frame now puts the logo in place before the next update instead of
            // showing the elements unposed.
            Tick();                                // the first frame right away
            return true;
        }

        /// <summary>Stops now and hands the game its events if it had not already had them.</summary>
        public void Finish()
        {
            // Returns when nothing was played or the play already ended with its schedule cleared.
            // This includes the failed-start path, which sets finished without a tick.
            if (r == null || (finished && tick == null)) return;
            // Captured before finished is set, so OnDone is raised only by the call that actually
            // ends the play.
            bool already = finished;
            finished = true;
            if (tick != null) { tick.Pause(); tick = null; }
            if (!hitDone)
            {
                hitDone = true;
                // Hiding the avatar before OnHit keeps a play that is cut short before the impact
                // consistent with a hit that happened.
                HideAvatar();
                Safe(r.OnHit);
            }
            // Each caller callback is wrapped so a throwing callback is logged and does not stop
            // the rest of the teardown.
            Safe(() => r.SetLogoVisible?.Invoke(true));
            Safe(() => r.CardScale?.Invoke(1f));
            // Removing fx takes every child element, and with it the schedule owner, off the
            // caller's layer.
            if (fx != null) fx.RemoveFromHierarchy();
            fx = null;
            if (!already) Safe(r.OnDone);
        }

        // -- Elements --------------------------------------------------------

        void BuildElements()
        {
            // The children are added in draw order, so later ones paint on top: speed lines and
            // rings, fire, shards, flash, logo, embers, then the tag.
            fx = Full();
            r.Layer.Add(fx);

            back = Full();
            back.generateVisualContent += DrawBack;
            fx.Add(back);

            fireEl = Abs();
            fireEl.generateVisualContent += DrawFuel;
            fx.Add(fireEl);

            shardsEl = Abs();
            shardsEl.generateVisualContent += DrawShards;
            fx.Add(shardsEl);

            flashEl = Abs();
            // The -50% translate below turns the left and top set by Flash into the flash's
            // center.
            flashEl.style.backgroundImage = new StyleBackground(KOBoomerang.GlowTex());
            flashEl.style.opacity = 0f;
            flashEl.style.translate = new UnityEngine.UIElements.Translate(Length.Percent(-50f), Length.Percent(-50f));
            fx.Add(flashEl);

            logoRoot = Abs();
            // The same centering trick: ApplyLogo writes the logo center into left and top.
            logoRoot.style.translate = new UnityEngine.UIElements.Translate(Length.Percent(-50f), Length.Percent(-50f));
            shadowEl = Fill(r.Logo, UITK.Alpha(Color.black, 0.65f));
            rimEl = Fill(r.Logo, Red);
            // Scaled to 1.12 so the red rim shows as an edge around the white face above it.
            rimEl.style.scale = new Scale(new Vector3(1.12f, 1.12f, 1f));
            faceEl = Fill(r.Logo, Color.white);
            heatEl = Fill(r.Logo, HotWhite);
            logoRoot.Add(shadowEl);
            logoRoot.Add(rimEl);
            logoRoot.Add(faceEl);
            logoRoot.Add(heatEl);
            fx.Add(logoRoot);

            front = Full();
            front.generateVisualContent += DrawFront;
            fx.Add(front);

            furyTag = null;
            if (s.ShowFuryTag)
            {
                furyTag = new Label(global::T._("Fury").ToUpperInvariant() + "!") { pickingMode = PickingMode.Ignore };
                furyTag.AddToClassList("komik");
                furyTag.style.position = Position.Absolute;
                furyTag.style.color = Color.white;
                furyTag.style.unityFontStyleAndWeight = FontStyle.Bold;
                furyTag.style.textShadow = new TextShadow { offset = new Vector2(3f, 3f), blurRadius = 0f, color = Color.black };
                furyTag.style.unityTextOutlineColor = Red;
                furyTag.style.unityTextOutlineWidth = 1f;
                // Translating by -50% and -100% anchors the tag's bottom center at the left and
                // top that UpdateTag writes.
                furyTag.style.translate = new UnityEngine.UIElements.Translate(Length.Percent(-50f), Length.Percent(-100f));
                furyTag.style.opacity = 0f;
                fx.Add(furyTag);
            }
        }

        void SizeLogo()
        {
            logoRoot.style.width = sBig;
            logoRoot.style.height = sBig;
            // The tag's font follows the logo size within 18 to 46. For example, sBig 128 gives
            // 53.76, which is clamped to 46.
            if (furyTag != null) furyTag.style.fontSize = Mathf.Clamp(sBig * 0.42f, 18f, 46f);
        }

        // -- Timeline --------------------------------------------------------

        /// <summary>The flame quad is the bounds of the whole trajectory plus a margin (flame, trail and the blast around the card), and the noise fields are sized over the quads.</summary>
        void LayoutFire()
        {
            // The overshoot length and the two curve offsets in layer units, matching the control
            // points Step later uses.
            float ovs = s.Overshoot * dist, rCurve = s.ReturnCurvature * dist, tCurve = s.ThrowCurvature * dist;
            // A cubic Bezier stays inside the hull of its control points, so bounding these points
            // bounds both curves. The lifted point covers the detach rise.
            Vector2[] path =
            {
                home, home + new Vector2(0f, -sBig * 0.4f), target,
                overshootEnd,
                home + dir * dist * 0.33f + nrm * side * tCurve, target - dir * dist * 0.3f + nrm * side * tCurve * 0.7f,
                overshootEnd + dir * ovs * 0.8f - nrm * side * rCurve, home + (overshootEnd - home) * 0.25f - nrm * side * rCurve * 0.9f,
            };
            Vector2 lo = path[0], hi = path[0];
            foreach (var p in path) { lo = Vector2.Min(lo, p); hi = Vector2.Max(hi, p); }
            // Room for the flame around the logo at full speed stretch, plus a fixed 12. For
            // example, sBig 128, FlameLength 1 and SpeedStretch 0.5 give 128 × 2.4 + 12 = 319.2.
            float pad = sBig * (0.9f + s.FlameLength * (1f + s.SpeedStretch)) + 12f;
            float avatarSpan = Mathf.Max(avatarRect.width, avatarRect.height);
            // Also grows the quad to cover the blast star around the target, out to (BlastRadius +
            // 0.7) times the avatar's larger side.
            lo = Vector2.Min(lo - Vector2.one * pad, target - Vector2.one * avatarSpan * (s.BlastRadius + 0.7f));
            hi = Vector2.Max(hi + Vector2.one * pad, target + Vector2.one * avatarSpan * (s.BlastRadius + 0.7f));
            fireRect = Clip(Rect.MinMaxRect(lo.x, lo.y, hi.x, hi.y));
            Place(fireEl, fireRect);

            // The shards' quad: their flight over the burn time plus their fall.
            float bs = s.BurnMs / 1000f;
            // Half-size of the shard quad: part of the avatar, plus the fastest shard's flight
            // over the burn time (1.3 × FragmentSpeed, matching the frame pieces' speed factor),
            // plus 30.
            float sp = avatarSpan * 0.6f + s.FragmentSpeed * 1.3f * bs + 30f;
            // Only the bottom edge grows for gravity, by the fall distance ½·g·t² over the burn
            // time. For example, gravity 800 and 1 s add 400.
            shardsRect = Clip(Rect.MinMaxRect(target.x - sp, target.y - sp, target.x + sp, target.y + sp + 0.5f * Mathf.Max(0f, s.FragmentGravity) * bs * bs));
            Place(shardsEl, shardsRect);

            fire.FlameSize = fireRect.size;
            fire.BurnSize = shardsRect.size;
            fire.Temperature = s.Temperature;
            fire.Turbulence = s.Turbulence;
            fire.Speed = s.FlameSpeed;
            fire.Distortion = s.Distortion;
            // Noise cell sizes are floored at 4 units so a tiny logo or avatar does not produce an
            // overly fine pattern.
            fire.Scale = Mathf.Max(4f, sBig * s.NoiseScale);
            fire.Edge = s.BurnEdge;
            fire.Char = s.Char;
            fire.BurnScale = Mathf.Max(4f, avatarSpan * 0.16f);
            fire.Burn = 0f;
            // Low quality never tries the shaders. Otherwise the Apply calls decide, and a false
            // return sends the drawing down the painted-color paths.
            bool use = q != FuryKOSettings.Quality.Low;
            flames = use && fire.ApplyFlames(fireEl);
            burns = use && fire.ApplyBurn(shardsEl);
        }

        /// <summary>Limits a quad to the layer's content rect (unchanged while the layer has no layout yet).</summary>
        Rect Clip(Rect rc)
        {
            // A NaN or sub-unit content rect means the layer has no layout yet, so the quad is
            // left as computed.
            Rect lc = r.Layer.contentRect;
            if (float.IsNaN(lc.width) || lc.width < 1f || lc.height < 1f) return rc;
            return Rect.MinMaxRect(Mathf.Max(rc.xMin, lc.xMin), Mathf.Max(rc.yMin, lc.yMin), Mathf.Min(rc.xMax, lc.xMax), Mathf.Min(rc.yMax, lc.yMax));
        }

        static void Place(VisualElement e, Rect rc)
        {
            // Width and height are floored at 1 so a fully clipped quad still has a size.
            e.style.left = rc.x; e.style.top = rc.y; e.style.width = Mathf.Max(1f, rc.width); e.style.height = Mathf.Max(1f, rc.height);
        }

        void Tick()
        {
            // A scheduled call that arrives after Finish does nothing.
            if (finished) return;
            try
            {
                // If the layer was detached from its panel, the play ends at once and still raises
                // its events.
                if (fx == null || fx.panel == null)
                {
                    Finish();
                    return;
                }
                prevMs = nowMs;
                nowMs = (Time.realtimeSinceStartup - t0) * 1000f;
                Step(nowMs);
                // Finish is called after the last Step, so the final pose of the snap is drawn
                // before teardown.
                if (nowMs >= EndAt) Finish();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish();
            }
        }

        void Step(float ms)
        {
            // Floored at 1 ms so the velocity division below never divides by zero on a repeated
            // timestamp.
            float dt = Mathf.Max(0.001f, (ms - prevMs) / 1000f);
            // Re-read each frame, falling back to the previous home on failure, so the return and
            // snap land where the resting logo now is.
            home = SafeHome(home);                                 // follows the card if it moves

            prevPos = pos;
            // Defaults for the pose. Each beat overrides only what it animates.
            float scale = 1f, scaleFx = 1f, glow = 0f;
            float squash = 0f, relief = 0f, heat = 0f;
            Vector2 into = Vector2.down;

            // At the impact: flash, shake and the shards; they fly after the hit stop.
            if (ms >= ImpactAt && !impactBuilt)
            {
                // Checked before the beat branches so a long frame that jumps past several beats
                // still runs the impact and then the shatter, in that order.
                impactBuilt = true;
                OnImpact(ms);
            }
            // The shards start moving only after the hit stop H, and only once the impact has
            // built them.
            if (ms >= ImpactAt + H && impactBuilt && !shattered)
            {
                shattered = true;
                Explode(ms);
            }

            // The beats follow in order by elapsed time. Exactly one branch poses the logo each
            // frame.
            if (ms < I)
            {
                // Ignite: it vibrates in place, swells and starts to glow.
                float k = ms / Mathf.Max(1, I);
                // The vibration radius grows from 30% to 130% of IgniteVibration over the ignite.
                pos = home + UnityEngine.Random.insideUnitCircle * s.IgniteVibration * (0.3f + k);
                angle = UnityEngine.Random.Range(-3f, 3f) * k;
                // The swell pulses 2.5 times over the beat (sin of 5πk), and the pulses grow with
                // k.
                scale = s0 * (1f + 0.08f * Mathf.Sin(k * Mathf.PI * 5f) * k);
                glow = 0.35f * k;
                // The fuel reaches full strength at k ≈ 0.71, since k × 1.4 hits 1 there.
                logoFuel = Mathf.SmoothStep(0f, 1f, Mathf.Min(1f, k * 1.4f));
                logoFuelScale = s0 * 0.92f;
                scaleFx = 1f - 0.04f * Mathf.Sin(k * Mathf.PI * 0.5f);
                // The tag appears once, at the first frame past 30% of the ignite.
                if (tagAt < 0f && k > 0.3f) tagAt = ms;
                // At most one ember every 24 ms; EmberRoll may still skip it.
                if (ms - lastEmberMs > 24f)
                {
                    lastEmberMs = ms;
                    IgniteEmbers(ms);
                }
            }
            else if (ms < I + D)
            {
                // Detach: it lifts off the card with a flash, pulls back and swells.
                float k = (ms - I) / Mathf.Max(1, D);
                // The detach flash, sound and burst fire on the first frame of this beat only.
                if (!detached)
                {
                    detached = true;
                    if (!r.ReduceFlashes) Flash(home, sBig * 1.6f, 120, HotWhite);
                    Sfx(s.SfxDetach);
                    BurstEmbers(home, ms, Scaled(10), 120f, 260f);
                }
                // Ease-out cubic. For example, k = 0.5 gives 0.875.
                float e = 1f - Mathf.Pow(1f - k, 3f);
                // Lifts by 0.24·sBig and pulls back against the throw by 0.14·sBig at full
                // progress.
                pos = home + new Vector2(0f, -sBig * 0.24f) * e - dir * sBig * 0.14f * e;
                // The throw starts from wherever the detach left the logo. If a frame skips the
                // detach entirely, this stays at home, where Play set it.
                detachEnd = pos;
                angle = -60f * k * k;
                // BackOut overshoots 1 before settling, so the logo swells slightly past full
                // size.
                scale = Mathf.LerpUnclamped(s0, 1f, BackOut(k, 1.6f));
                relief = e;
                glow = Mathf.Lerp(0.35f, 1f, e);
                logoFuel = 1f;
                logoFuelScale = Mathf.Lerp(s0 * 0.92f, 1.05f, e);
                heat = 0.2f * e;
                scaleFx = 1f - 0.04f * (1f - k);
                // The flame wind turns from Vector2.down toward pointing away from the throw.
                into = Vector2.Lerp(Vector2.down, -dir, e);
            }
            else if (ms < ImpactAt)
            {
                // Throw: a curved Bezier to the target, spinning, embers streaming off it.
                float k = (ms - I - D) / Mathf.Max(1, T);
                if (!threw)
                {
                    threw = true;
                    Sfx(s.SfxSpin);
                }
                // The throw ease curve's output is clamped to 0..1 so the logo never leaves the
                // Bezier.
                float e = Mathf.Clamp01(s.ThrowEase.Evaluate(k));
                float cu = s.ThrowCurvature * dist;
                // The control points match those LayoutFire bounded, but start from detachEnd.
                pos = Bezier(detachEnd, detachEnd + dir * dist * 0.33f + nrm * side * cu, target - dir * dist * 0.3f + nrm * side * cu * 0.7f, target, e);
                // The spin speeds up slightly over the throw. At k = 1 the angle is -60 +
                // 360·ThrowTurns, which the next beat takes up as a0.
                angle = -60f + 360f * s.ThrowTurns * (k * 0.85f + k * k * 0.15f);
                scale = Mathf.Lerp(1f, 0.94f, k);
                heat = 0.25f;
                squash = 1f;
                relief = 1f;
                glow = 1f;
                logoFuel = 1f;
                logoFuelScale = 1.12f;
                Trail(ms);
                if (q != FuryKOSettings.Quality.Low) SpeedLines(ms);
                // Embers are shed every 12 ms on High and every 22 ms otherwise, each carrying 35%
                // of the logo's velocity.
                if (ms - lastEmberMs > (q == FuryKOSettings.Quality.High ? 12f : 22f))
                {
                    lastEmberMs = ms;
                    ShedEmbers(ms, 0.35f);
                }
            }
            else if (ms < ReturnAt)
            {
                // Hit stop (the pop at the target), then the overshoot past it with 140 degrees more spin.
                float a0 = -60f + 360f * s.ThrowTurns;     // where the spin was left
                // Time since the hit stop ended. It is negative while the logo is still held at
                // the target.
                float a = ms - ImpactAt - H;
                if (a < 0f)
                {
                    pos = target;
                    angle = a0;
                    scale = 1.14f;                           // the pop, during the hit stop
                }
                else
                {
                    // Overshoot along the throw direction, easing out.
                    float e = a / Mathf.Max(1, M - H);
                    // e reaches 1 at ReturnAt, because M − H is the overshoot's share of the beat.
                    // b eases it out quadratically; for example, e = 0.5 gives 0.75.
                    float b = 1f - (1f - e) * (1f - e);
                    pos = target + dir * s.Overshoot * dist * b;
                    angle = a0 + 140f * b;
                    scale = Mathf.Lerp(1.05f, 0.95f, e);
                }
                // The return curve always starts from the full overshoot point.
                overshootEnd = target + dir * s.Overshoot * dist;
                heat = 0.3f;
                // Full squash, relief, glow and fuel hold through the impact and the overshoot.
                squash = relief = glow = logoFuel = 1f;
                logoFuelScale = 1.05f;
                Trail(ms);
            }
            else if (ms < SnapAt)
            {
                // The return: it curves back home and spins once more; the fuel fades.
                float k = (ms - ReturnAt) / Mathf.Max(1, R);
                // The return sound plays on the first frame of this beat only.
                if (!returned)
                {
                    returned = true;
                    Sfx(s.SfxReturn);
                }
                float e = Mathf.Clamp01(s.ReturnEase.Evaluate(k));
                float ovL = s.Overshoot * dist, rCurveL = s.ReturnCurvature * dist;
                // The control points use −nrm·side, so the return bows to the opposite side from
                // the throw.
                pos = Bezier(overshootEnd, overshootEnd + dir * ovL * 0.8f - nrm * side * rCurveL, home + (overshootEnd - home) * 0.25f - nrm * side * rCurveL * 0.9f, home, e);
                // Continues the spin from the angle the overshoot ended at: the throw's end plus
                // 140 degrees.
                float a0 = -60f + 360f * s.ThrowTurns + 140f;   // where the overshoot left the spin
                angle = a0 + 360f * s.ReturnTurns * (1f - (1f - k) * (1f - k));
                // Growing with k² keeps the logo small early in the return. It ends at s0·1.12,
                // the size the snap starts from.
                scale = Mathf.Lerp(0.95f, s0 * 1.12f, k * k);
                squash = 1f - k;
                relief = 1f;
                glow = Mathf.Lerp(0.9f, 0.45f, k);
                logoFuel = Mathf.Lerp(1f, 0.75f, k);
                logoFuelScale = Mathf.Lerp(1.05f, s0 * 1f, k);
                Trail(ms);
                // Sparse embers, every 30 ms, carrying only 8% of the velocity.
                if (ms - lastEmberMs > 30f)
                {
                    lastEmberMs = ms;
                    ShedEmbers(ms, 0.08f);
                }
            }
            else
            {
                // The snap and the extinguishing: it lands on the card again, spins to its rest angle with a bounce, and its own heat goes out while the real logo is revealed there.
                float k = Mathf.Clamp01((ms - SnapAt) / Mathf.Max(1, X));
                // The real logo is revealed once, under the fading copy, so the swap is hidden by
                // the glow.
                if (!logoBack)
                {
                    logoBack = true;
                    Safe(() => r.SetLogoVisible?.Invoke(true));
                    Sfx(s.SfxSnap);
                    // Starts the snap ring that DrawBack expands around home.
                    snapRingAt = ms;
                    BurstEmbers(home, ms, Scaled(8), 80f, 180f);
                }
                pos = home;
                float aEnd = -60f + 360f * s.ThrowTurns + 140f + 360f * s.ReturnTurns;
                // Rounds up to the next full turn so the logo rests upright. For example,
                // ThrowTurns 2 and ReturnTurns 1 give aEnd 1160 and aFull 1440.
                float aFull = Mathf.Ceil(aEnd / 360f) * 360f;   // the next full turn
                // Because BackOut runs on k × 2, the angle settles within the first half of the
                // beat after a small overswing.
                angle = Mathf.LerpUnclamped(aEnd, aFull, BackOut(Mathf.Min(1f, k * 2f), 1.2f));
                // The scale dips to 92% of rest over the first 30%, then bounces back to s0.
                scale = k < 0.3f ? Mathf.Lerp(s0 * 1.12f, s0 * 0.92f, k / 0.3f) : Mathf.LerpUnclamped(s0 * 0.92f, s0, BackOut((k - 0.3f) / 0.7f, 1.6f));
                relief = 1f - k;
                glow = 0.45f * (1f - k);
                logoFuel = Mathf.Pow(1f - k, 1.6f) * 0.75f;
                logoFuelScale = s0 * Mathf.Lerp(1f, 0.7f, k);
                scaleFx = 1f + 0.05f * Mathf.Sin(Mathf.Min(1f, k * 1.7f) * Mathf.PI);
                // The copy stays opaque until k = 0.4, then fades linearly to 0 at k = 1.
                logoRoot.style.opacity = k < 0.4f ? 1f : 1f - (k - 0.4f) / 0.6f;
                // Smoulder embers stop after 70% of the beat.
                if (k < 0.7f && ms - lastEmberMs > 45f)
                {
                    lastEmberMs = ms;
                    IgniteEmbers(ms);             // it still smoulders for a while
                }
            }

            // Velocity comes from the pose change, so it reflects every beat's motion, including
            // the vibration.
            vel = (pos - prevPos) / dt;
            float speed = vel.magnitude;
            // Between the end of the detach and the snap, and above 40 units per second, the
            // flames blow against the motion.
            if (ms >= I + D && ms < SnapAt && speed > 40f) into = -vel / speed;
            // For the first 80% of the blast, the wind is pulled 80% toward Vector2.down.
            if (blastAt >= 0f && ms - blastAt < s.BlastMs * 0.8f) into = Vector2.Lerp(into, Vector2.down, 0.8f);
            // Frame-rate independent smoothing. At 60 fps (dt ≈ 0.0167) each frame moves about 21%
            // of the way.
            wind = Vector2.Lerp(wind, into, 1f - Mathf.Exp(-dt * 14f));

            // speedShare reaches 1 at 1.4 times the average throw speed.
            float speedShare = Mathf.Clamp01(speed / Mathf.Max(1f, throwSpeed * 1.4f));
            fire.Wind = wind;
            // Example: sBig 128, FlameLength 1, SpeedStretch 0.5 and speedShare 1 give a flame 192
            // long.
            fire.Length = sBig * s.FlameLength * (1f + s.SpeedStretch * speedShare);
            fire.Intensity = s.Intensity;
            fire.Temperature = Mathf.Clamp01(s.Temperature + heat);
            // The burn follows the shatter.
            if (explodeAt >= 0f) fire.Burn = Mathf.Pow(Mathf.Clamp01((ms - explodeAt) / Mathf.Max(1, s.BurnMs)), 0.85f);

            ApplyLogo(pos, angle, scale, squash, relief, glow * s.Incandescence);
            UpdateTag(ms);
            SetCardScale(scaleFx);
            UpdateEmbers(ms, dt);
            // Ash and embers come off the shards only while the burn is between 0.15 and 0.95, at
            // most every 34 ms.
            if (explodeAt >= 0f && ms - lastAshMs > 34f && fire.Burn > 0.15f && fire.Burn < 0.95f)
            {
                lastAshMs = ms;
                ShardEmbers(ms);
            }
            ApplyShake(ms);
            UpdateFlash(ms);
            back.MarkDirtyRepaint();
            fireEl.MarkDirtyRepaint();
            front.MarkDirtyRepaint();
            // The shard layer is repainted only once shards exist, from the impact on.
            if (shards.Count > 0) shardsEl.MarkDirtyRepaint();
        }

        void ApplyLogo(Vector2 at, float deg, float scale, float squash, float relief, float incand)
        {
            // left and top are the center, because of logoRoot's -50% translate.
            logoRoot.style.left = at.x; logoRoot.style.top = at.y;
            logoRoot.style.rotate = new UnityEngine.UIElements.Rotate(new Angle(deg));
            // Full squash flattens the logo vertically by 13%.
            float sy = scale * (1f - 0.13f * squash);
            logoRoot.style.scale = new Scale(new Vector3(scale, sy, 1f));
            // The dark relief under the logo, offset against its rotation.
            float off = s.ReliefOffset * relief, ang = -deg * Mathf.Deg2Rad;
            // Rotating the (off, off) offset by −deg cancels the root's rotation. The shadow
            // therefore stays offset down and right on screen as the logo spins.
            Vector2 off2 = new Vector2(Mathf.Cos(ang) * off - Mathf.Sin(ang) * off, Mathf.Sin(ang) * off + Mathf.Cos(ang) * off);
            shadowEl.style.translate = new UnityEngine.UIElements.Translate(off2.x, off2.y);
            shadowEl.style.opacity = relief;
            // The rim never drops below 40% opacity, so the red edge stays visible at zero glow.
            rimEl.style.opacity = Mathf.Clamp01(0.4f + incand);
            heatEl.style.opacity = Mathf.Clamp01(incand);
        }

        /// <summary>Pops the "FURY!" tag over the logo during the ignite and fades it out after the detach.</summary>
        void UpdateTag(float ms)
        {
            if (furyTag == null) return;
            // No tag before tagAt is set during the ignite.
            if (tagAt < 0f) { furyTag.style.opacity = 0f; return; }
            float t = (ms - tagAt) / 1000f;
            // The tag stays up from its appearance until the detach ends, plus 0.28 s. For
            // example, tagAt 100, I 300 and D 200 give 0.68 s.
            float dur = (I + D - tagAt) / 1000f + 0.28f;                   // it goes off the card with the detach
            // Pops in from 20% over 0.18 s with a strong BackOut overswing.
            float sc = t < 0.18f ? Mathf.LerpUnclamped(0.2f, 1f, BackOut(t / 0.18f, 2.4f)) : 1f;
            // After dur it fades over 0.22 s.
            float op = t < dur ? 1f : 1f - Mathf.Clamp01((t - dur) / 0.22f);
            furyTag.style.opacity = op;
            // Sits above the resting logo and rises 30 units per second once it starts fading.
            furyTag.style.left = home.x; furyTag.style.top = home.y - sBig * s0 * 0.75f - 30f * Mathf.Max(0f, t - dur);
            furyTag.style.scale = new Scale(new Vector3(sc, sc, 1f));
            furyTag.style.rotate = new UnityEngine.UIElements.Rotate(new Angle(-8f));
        }

        // -- Impact: cover and shatter ----------------------------------------

        void OnImpact(float ms)
        {
            // Set first so that Finish, if reached later, does not raise OnHit again.
            hitDone = true;
            Sfx(s.SfxImpact);
            Sfx(s.SfxFuryImpact);
            Sfx(s.SfxCall);
            float avatarSpan = Mathf.Max(avatarRect.width, avatarRect.height);
            // With ReduceFlashes the flash is 60% the size, 160 ms instead of 220, and more
            // orange.
            Flash(target, avatarSpan * s.FlashSize * (r.ReduceFlashes ? 0.6f : 1f), r.ReduceFlashes ? 160 : 220, Color.Lerp(HotWhite, Orange, r.ReduceFlashes ? 0.6f : 0.2f));
            blastAt = ms;
            shockAt = ms;
            // Random irregularities: 16 for the blast star, where even indices are spikes, and 28
            // for the shockwave.
            blastJag = Jags(16);
            shockJag = Jags(28);
            // Shards are built from the avatar's current style and rect, in the same frame the
            // avatar is hidden.
            BuildShards();
            HideAvatar();
            // Scaled(26) embers burst from the target at 260–640 units per second, biased along
            // the throw.
            BurstEmbers(target, ms, Scaled(26), 260f, 640f);
            shakeAt = ms;
            // The stage shake is requested along the throw direction, only when shaking is allowed
            // and the intensity is positive.
            if (r.AllowShake && s.ShakeIntensity > 0f) Safe(() => r.Shake?.Invoke(dir, s.ShakeIntensity, s.ShakeMs));
            Safe(r.OnHit);
        }

        static float[] Jags(int n)
        {
            var a = new float[n];
            // Each value lies in −1..1. Star and Jagged scale it by their own jag factor.
            for (int i = 0; i < n; i++) a[i] = UnityEngine.Random.Range(-1f, 1f);
            return a;
        }

        /// <summary>The defeated card's avatar disappears (the shards take its place); the caller is told so it can cover the card.</summary>
        void HideAvatar()
        {
            // The null check lets Finish call this even when the request had no avatar.
            if (r?.Avatar == null) return;
            // Only opacity is changed, so the avatar keeps its layout while hidden.
            r.Avatar.style.opacity = 0f;
            Safe(() => r.AvatarShattered?.Invoke(r.Avatar));
        }

        /// <summary>Starts the shards' flight, each after a small random delay.</summary>
        void Explode(float ms)
        {
            Sfx(s.SfxShatter);
            explodeAt = ms;
            // Each shard starts within 40 ms of the shatter. Before this, Delay is float.MaxValue,
            // so ShardAt keeps it at rest.
            foreach (var sh in shards) sh.Delay = ms + UnityEngine.Random.Range(0f, 40f);
        }

        void BuildShards()
        {
            shards.Clear();
            var bg = r.Avatar.resolvedStyle.backgroundImage;
            var whole = new Rect(0f, 0f, 1f, 1f);
            shardTex = null;
            // A plain texture is center-cropped like a cover fit. A sprite uses its texture rect
            // normalized to 0..1. A render texture is used whole.
            if (bg.texture != null) { shardTex = bg.texture; whole = CoverUv(bg.texture.width, bg.texture.height); }
            else if (bg.sprite != null && bg.sprite.texture != null)
            {
                shardTex = bg.sprite.texture;
                var tr = bg.sprite.textureRect;
                whole = new Rect(tr.x / shardTex.width, tr.y / shardTex.height, tr.width / shardTex.width, tr.height / shardTex.height);
            }
            else if (bg.renderTexture != null) shardTex = bg.renderTexture;

            int n = s.Fragments;
            // Example: Fragments 12 becomes 6 on Low and 16 on High.
            if (q == FuryKOSettings.Quality.Low) n = Mathf.Min(n, 6);
            else if (q == FuryKOSettings.Quality.High) n = Mathf.RoundToInt(n * 1.3f);

            // Inner pieces around a split point, and outer pieces reaching out to the card's edge.
            int coarse = Mathf.Clamp(n / 2, 3, 24);
            // A corner radius of at least 40% of the width counts as round, so edges follow the
            // inscribed circle.
            bool round = r.Avatar.resolvedStyle.borderTopLeftRadius >= avatarRect.width * 0.4f;
            Rect rect = avatarRect;
            Vector2 c = rect.center - dir * Mathf.Min(rect.width, rect.height) * 0.12f;          // the split sits behind the throw, not at the card's own center
            float[] ang = new float[coarse];
            // One angle per sector, with a random start.
            float step = Mathf.PI * 2f / coarse, first = UnityEngine.Random.Range(0f, step);
            // The jitter is at most ±0.32 of a step, so neighbouring angles stay at least 0.36 of
            // a step apart and keep their order.
            for (int i = 0; i < coarse; i++) ang[i] = first + i * step + UnityEngine.Random.Range(-0.32f, 0.32f) * step;
            var raw = new Vector2[coarse];
            // Each inner ring point lies 32–58% of the way from the split point to the edge.
            for (int i = 0; i < coarse; i++) raw[i] = Vector2.Lerp(c, Boundary(rect, c, ang[i], round), UnityEngine.Random.Range(0.32f, 0.58f)); // the inner ring sits inside the card
            for (int i = 0; i < coarse; i++)
            {
                // The last sector wraps to the first, and its end angle is unwrapped by 2π so a1 >
                // a0.
                int nx = (i + 1) % coarse;
                float a0 = ang[i], a1 = ang[nx]; if (a1 < a0) a1 += Mathf.PI * 2f;
                // Inner triangle: split point and two neighbouring ring points, flying at 70%
                // speed.
                AddShard(new List<Vector2> { c, raw[i], raw[nx] }, rect, whole, c, 0.7f, false);
                // Outer piece: from a ring point out to the edge, along any corners or arc points
                // between the two angles, back to the next ring point.
                var pts = new List<Vector2> { raw[i], Boundary(rect, c, a0, round) };
                foreach (var p in Corners(rect, c, a0, a1, round)) pts.Add(p);
                pts.Add(Boundary(rect, c, a1, round));
                pts.Add(raw[nx]);
                AddShard(pts, rect, whole, c, 1f, false);
            }

            // The card's frame breaks into its own ring of pieces.
            float borderWidth = r.Avatar.resolvedStyle.borderTopWidth;
            // A frame ring is built only when the border is visible and thicker than 0.5.
            if (frameColor.a > 0.01f && borderWidth > 0.5f)
            {
                int m = q == FuryKOSettings.Quality.Low ? 4 : 8;
                Vector2 center = rect.center;
                for (int i = 0; i < m; i++)
                {
                    // The start of each segment is jittered by ±15% and its end is not, so
                    // neighbouring segments overlap a little.
                    float a0 = (i + UnityEngine.Random.Range(-0.15f, 0.15f)) * Mathf.PI * 2f / m, a1 = (i + 1) * Mathf.PI * 2f / m;
                    var pts = new List<Vector2>();
                    // Five points along the outer edge, then five back along an edge inset by 1.4
                    // × the border width, close a band.
                    for (int j = 0; j <= 4; j++) pts.Add(FrameEdge(rect, center, Mathf.Lerp(a0, a1, j / 4f), round, 0f));
                    for (int j = 4; j >= 0; j--) pts.Add(FrameEdge(rect, center, Mathf.Lerp(a0, a1, j / 4f), round, borderWidth * 1.4f));
                    // Frame pieces fly at 130% speed and are drawn untextured in the frame color.
                    AddShard(pts, rect, whole, c, 1.3f, true);
                }
            }
        }

        /// <summary>A point on the card's edge, moved inward by inset.</summary>
        static Vector2 FrameEdge(Rect b, Vector2 c, float a, bool round, float inset)
        {
            Vector2 p = Boundary(b, c, a, round);
            // Moves the point toward c along the ray from c.
            return p - (p - c).normalized * inset;
        }

        void AddShard(List<Vector2> poly, Rect b, Rect uvRect, Vector2 c, float speed, bool frame)
        {
            // The centroid becomes the shard's Home and its rotation center.
            Vector2 at = Vector2.zero;
            foreach (var p in poly) at += p;
            at /= poly.Count;
            var sh = new Shard { Local = new Vector2[poly.Count], Uv = new Vector2[poly.Count], Home = at, Frame = frame };
            for (int i = 0; i < poly.Count; i++)
            {
                sh.Local[i] = poly[i] - at;
                float u = (poly[i].x - b.xMin) / b.width;
                // The v value is flipped, because layout y grows downward while texture v grows
                // upward.
                float v = 1f - (poly[i].y - b.yMin) / b.height;
                // The normalized position maps into the image's crop rect.
                sh.Uv[i] = new Vector2(uvRect.xMin + u * uvRect.width, uvRect.yMin + v * uvRect.height);
            }
            Vector2 radial = at - c;
            // A centroid on the split point has no radial direction, so a random one is used.
            radial = radial.sqrMagnitude > 0.01f ? radial.normalized : UnityEngine.Random.insideUnitCircle.normalized;
            // 85% radial plus 50% along the throw, normalized, so the pieces spray away from the
            // hit. The speed varies from 60% to 125%.
            sh.Vel = (radial * 0.85f + dir * 0.5f).normalized * s.FragmentSpeed * UnityEngine.Random.Range(0.6f, 1.25f) * speed;
            sh.Spin = UnityEngine.Random.Range(200f, 560f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
            // Parked until Explode sets the real start time.
            sh.Delay = float.MaxValue;
            shards.Add(sh);
        }

        Vector2 ShardAt(Shard sh, out float t)
        {
            // t is in seconds. It is 0 before the shard's start, so the shard sits at Home.
            t = Mathf.Max(0f, nowMs - sh.Delay) / 1000f;
            // The linear drift loses up to 25% by t = 1 s. For example, t = 0.5 gives 0.875.
            float drag = 1f - 0.25f * Mathf.Min(1f, t);
            // Gravity adds ½·g·t² along +y, which is downward in layout space.
            return sh.Home + sh.Vel * t * drag + new Vector2(0f, 0.5f * s.FragmentGravity * t * t);
        }

        void DrawShards(MeshGenerationContext mgc)
        {
            if (shards.Count == 0) return;
            var org = shardsRect.position;
            // Burn progress 0..1 over BurnMs, measured from the shatter.
            float burn = explodeAt >= 0f ? Mathf.Clamp01((nowMs - explodeAt) / Mathf.Max(1, s.BurnMs)) : 0f;
            Color32 tint;
            Color32 frameTint;
            if (burns)
            {
                // The burn shader works on the shards: no alpha fade, only the flash white fades.
                float flashK = explodeAt < 0f ? 1f : Mathf.Clamp01(1f - (nowMs - explodeAt) / 120f);
                tint = Color.Lerp(Color.white, HotWhite, flashK);
                Color bc = Color.Lerp(frameColor, HotWhite, flashK); bc.a = 1f;
                frameTint = bc;
            }
            else
            {
                // Without the shader, the tint goes white to 0.3, then white to orange by 0.65,
                // then orange to dark red by 1.
                Color flashC = burn < 0.3f ? Color.white : (burn < 0.65f ? Color.Lerp(Color.white, Orange, (burn - 0.3f) / 0.35f) : Color.Lerp(Orange, DarkRed, (burn - 0.65f) / 0.35f));
                // Alpha holds until burn 0.55, then fades to 0 by 1.
                flashC.a = burn < 0.55f ? 1f : 1f - (burn - 0.55f) / 0.45f;
                tint = flashC;
                Color bc = Color.Lerp(frameColor, flashC, 0.5f);
                bc.a = flashC.a;
                frameTint = bc;
            }
            // Image pieces use the avatar texture. Frame pieces use no texture, only the frame
            // tint.
            DrawShardSet(mgc, false, shardTex, tint, org);
            DrawShardSet(mgc, true, null, frameTint, org);
        }

        void DrawShardSet(MeshGenerationContext mgc, bool frame, Texture tex, Color32 tint, Vector2 off)
        {
            int verts = 0, indices = 0;
            // Each shard is a fan: one center vertex plus one per corner, and one triangle per
            // corner.
            foreach (var sh in shards) if (sh.Frame == frame) { verts += sh.Local.Length + 1; indices += sh.Local.Length * 3; }
            // Nothing is drawn above 60000 vertices, which keeps the ushort indices below their
            // 65535 limit.
            if (verts == 0 || verts > 60000) return;
            MeshWriteData md = tex != null ? mgc.Allocate(verts, indices, tex) : mgc.Allocate(verts, indices);
            ushort baseV = 0;
            foreach (var sh in shards)
            {
                if (sh.Frame != frame) continue;
                Vector2 p = ShardAt(sh, out float t) - off;
                // Spin is in degrees per second, applied around the moving centroid.
                float ang = sh.Spin * t * Mathf.Deg2Rad;
                float cs = Mathf.Cos(ang), sn = Mathf.Sin(ang);
                // The center vertex samples the mean of the corner uvs.
                Vector2 uv0 = Vector2.zero;
                foreach (var u in sh.Uv) uv0 += u;
                uv0 /= sh.Uv.Length;
                md.SetNextVertex(new Vertex { position = new Vector3(p.x, p.y, Vertex.nearZ), tint = tint, uv = uv0 });
                for (int i = 0; i < sh.Local.Length; i++)
                {
                    // Shrinking each piece by 6% leaves thin gaps between neighbours.
                    Vector2 lp = sh.Local[i] * 0.94f;
                    Vector2 pos = p + new Vector2(lp.x * cs - lp.y * sn, lp.x * sn + lp.y * cs);
                    md.SetNextVertex(new Vertex { position = new Vector3(pos.x, pos.y, Vertex.nearZ), tint = tint, uv = sh.Uv[i] });
                }
                int n = sh.Local.Length;
                // The triangles run from the center to each corner and the next. The modulo closes
                // the fan on the first corner.
                for (int i = 0; i < n; i++)
                {
                    md.SetNextIndex(baseV);
                    md.SetNextIndex((ushort)(baseV + 1 + i));
                    md.SetNextIndex((ushort)(baseV + 1 + (i + 1) % n));
                }
                baseV += (ushort)(n + 1);
            }
        }

        // -- Fire (background and foreground) --------------------------------

        /// <summary>The fire layer: the trail ribbon, the blast star and the logo's fuel glow (white under the flame shader, in fire colors without it).</summary>
        void DrawFuel(MeshGenerationContext mgc)
        {
            Vector2 org = fireRect.position;
            Painter2D p = mgc.painter2D;
            float ms = nowMs;
            // The trail is full until the return, fades to 30% by the snap, then is hidden. For
            // example, the return's midpoint gives 0.65.
            float trailK = ms < ReturnAt ? 1f : ms < SnapAt ? 1f - (ms - ReturnAt) / Mathf.Max(1, R) * 0.7f : 0f;
            // Trail.
            if (trail.Count > 1 && trailK > 0f)
            {
                float w = s.TrailWidth * sBig;
                // Under the flame shader the ribbon is a single white fuel mask. Without it, three
                // narrowing bands paint red, orange and yellow.
                if (flames)
                {
                    Ribbon(p, org, w, White, 0.9f * trailK);
                }
                else
                {
                    Ribbon(p, org, w, Red, 0.85f * trailK);
                    Ribbon(p, org, w * 0.6f, Orange, 0.9f * trailK);
                    Ribbon(p, org, w * 0.3f, Yellow, 0.95f * trailK);
                }
            }
            // Blast.
            if (blastAt >= 0f && blastJag != null)
            {
                // Blast progress 0..1 over BlastMs.
                float k = (ms - blastAt) / Mathf.Max(1, s.BlastMs);
                if (k < 1f)
                {
                    float avatarSpan = Mathf.Max(avatarRect.width, avatarRect.height);
                    // The radius grows from 0.3 of the avatar's larger side with an ease-out cubic
                    // and is full at k = 0.625.
                    float rad = avatarSpan * 0.3f + avatarSpan * s.BlastRadius * 0.6f * (1f - Mathf.Pow(1f - Mathf.Min(1f, k * 1.6f), 3f));
                    // Full alpha for the first 12%, then a curved fade to 0.
                    float a = k < 0.12f ? 1f : Mathf.Pow(1f - (k - 0.12f) / 0.88f, 1.4f);
                    Vector2 cf = target - org;
                    if (flames)
                    {
                        // Two counter-rotating white stars when the shader colors them, three
                        // colored stars otherwise.
                        Star(p, cf, rad, 0.35f, k * 40f, White, a);
                        Star(p, cf, rad * 0.55f, 0.2f, -k * 60f, White, a);
                    }
                    else
                    {
                        Star(p, cf, rad, 0.35f, k * 40f, Red, a);
                        Star(p, cf, rad * 0.75f, 0.3f, -k * 50f, Orange, a);
                        Star(p, cf, rad * 0.45f, 0.2f, k * 70f, Yellow, a);
                    }
                }
            }
            // The logo's own fuel glow.
            if (logoFuel > 0.01f && r.Logo != null && r.Logo.texture != null)
            {
                // The glow follows the logo's position and angle. Without the shader it is orange,
                // 75% as strong, and 20% larger.
                Color c = flames ? White : Orange;
                c.a = flames ? logoFuel : logoFuel * 0.75f;
                float size = sBig * logoFuelScale * (flames ? 1f : 1.2f);
                Quad(mgc, r.Logo, pos - org, size, angle, c);
            }
        }

        /// <summary>The trail as quads between its points, narrowing and fading with age.</summary>
        void Ribbon(Painter2D p, Vector2 off, float width, Color col, float alpha)
        {
            // Walks from the newest point toward the oldest, one quad per segment.
            int n = trail.Count;
            float life = Mathf.Max(1, s.TrailMs);
            for (int i = n - 1; i > 0; i--)
            {
                TrailPoint a = trail[i];
                TrailPoint b = trail[i - 1];
                // Ages as 0..1 over TrailMs. A segment whose two ends have both expired is
                // skipped.
                float ka = Mathf.Clamp01((nowMs - a.T) / life);
                float kb = Mathf.Clamp01((nowMs - b.T) / life);
                if (ka >= 1f && kb >= 1f) continue;
                Vector2 d = b.P - a.P;
                // Segments shorter than 0.5 units are skipped, since their normal would be
                // unstable.
                if (d.sqrMagnitude < 0.25f) continue;
                Vector2 side2 = new Vector2(-d.y, d.x).normalized;
                // Each half-width tapers with age as (1 − age)^0.7 and reaches 0 at TrailMs.
                float wa = width * Mathf.Pow(1f - ka, 0.7f) * 0.5f;
                float wb = width * Mathf.Pow(1f - kb, 0.7f) * 0.5f;
                // The alpha also fades with the segment's mean age.
                p.fillColor = UITK.Alpha(col, alpha * (1f - (ka + kb) * 0.5f));
                p.BeginPath();
                p.MoveTo(a.P - off + side2 * wa);
                p.LineTo(b.P - off + side2 * wb);
                p.LineTo(b.P - off - side2 * wb);
                p.LineTo(a.P - off - side2 * wa);
                p.ClosePath();
                p.Fill();
            }
        }

        /// <summary>A jagged star, its long spikes varied by blastJag.</summary>
        void Star(Painter2D p, Vector2 c, float rad, float jag, float rotDeg, Color col, float alpha)
        {
            // Uses blastJag's count, so there is one point per jag value.
            int n = blastJag.Length;
            float rot = rotDeg * Mathf.Deg2Rad;
            p.fillColor = UITK.Alpha(col, alpha);
            p.BeginPath();
            for (int i = 0; i < n; i++)
            {
                float a = rot + i * Mathf.PI * 2f / n;
                // Even points are spikes varied by blastJag; odd points are notches. For example,
                // jag 0.35 puts notches at 0.65·rad and spikes between 0.825 and 1.175·rad.
                float rr = rad * (i % 2 == 0 ? 1f + jag * 0.5f * blastJag[i] : 1f - jag);
                Vector2 pt = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rr;
                if (i == 0) p.MoveTo(pt); else p.LineTo(pt);
            }
            p.ClosePath();
            p.Fill();
        }

        /// <summary>A rotated quad of the sprite, kept to its aspect ratio.</summary>
        static void Quad(MeshGenerationContext mgc, Sprite sp, Vector2 c, float size, float deg, Color tint)
        {
            Pivot pv;
            pv.c = c;
            Texture2D tex = sp.texture;
            Rect tr = sp.textureRect;
            // The sprite's texture rect is normalized into uv bounds.
            float u0 = tr.xMin / tex.width, u1 = tr.xMax / tex.width;
            float v0 = tr.yMin / tex.height, v1 = tr.yMax / tex.height;
            float aspect = tr.height > 0f ? tr.width / tr.height : 1f;
            // Fits the sprite inside a size × size box. For example, aspect 2 gives a half width
            // of size/2 and a half height of size/4.
            float hw = size * 0.5f * Mathf.Min(1f, aspect);
            float hh = size * 0.5f * Mathf.Min(1f, 1f / aspect);
            float rad = deg * Mathf.Deg2Rad;
            pv.cs = Mathf.Cos(rad);
            pv.sn = Mathf.Sin(rad);
            // The quad has four vertices and two triangles, sampling the sprite's texture.
            MeshWriteData md = mgc.Allocate(4, 6, tex);
            Color32 t = tint;
            // The top corners of the layout (−hh) take v1, because texture v grows upward.
            md.SetNextVertex(new Vertex { position = V3(Rot(-hw, -hh, ref pv)), tint = t, uv = new Vector2(u0, v1) });
            md.SetNextVertex(new Vertex { position = V3(Rot(hw, -hh, ref pv)), tint = t, uv = new Vector2(u1, v1) });
            md.SetNextVertex(new Vertex { position = V3(Rot(hw, hh, ref pv)), tint = t, uv = new Vector2(u1, v0) });
            md.SetNextVertex(new Vertex { position = V3(Rot(-hw, hh, ref pv)), tint = t, uv = new Vector2(u0, v0) });
            md.SetNextIndex(0);
            md.SetNextIndex(1);
            md.SetNextIndex(2);
            md.SetNextIndex(0);
            md.SetNextIndex(2);
            md.SetNextIndex(3);
        }

        /// <summary>A rotation about a center, passed by reference.</summary>
        struct Pivot { public Vector2 c; public float cs, sn; }

        /// <summary>
        /// Rotates the offset (x, y) by the pivot's angle and adds its center.
        /// </summary>
        static Vector2 Rot(float x, float y, ref Pivot pv) { return pv.c + new Vector2(x * pv.cs - y * pv.sn, x * pv.sn + y * pv.cs); }

        /// <summary>
        /// Places a point at the near depth that UI Toolkit vertices use.
        /// </summary>
        static Vector3 V3(Vector2 v) { return new Vector3(v.x, v.y, Vertex.nearZ); }

        /// <summary>
        /// Background: speed lines, the shockwave and the snap ring.
        /// Foreground: the embers, painted as diamonds in front of the logo and the card.
        /// </summary>
        void DrawBack(MeshGenerationContext mgc)
        {
            Painter2D p = mgc.painter2D;
            // Miter joins and butt caps keep the jagged rings sharp.
            p.lineJoin = LineJoin.Miter; p.lineCap = LineCap.Butt;
            float ms = nowMs;
            // Speed lines.
            p.lineWidth = 2.5f;
            // Runs in reverse so expired lines can be removed during the same pass that draws the
            // rest.
            for (int i = speedLines.Count - 1; i >= 0; i--)
            {
                // Each speed line lives 150 ms and shrinks from its start toward half its length.
                float k = (ms - speedLines[i].Born) / 150f;
                if (k >= 1f) { speedLines.RemoveAt(i); continue; }
                p.strokeColor = UITK.Alpha(Color.white, 0.8f * (1f - k));
                p.BeginPath();
                p.MoveTo(speedLines[i].A);
                p.LineTo(Vector2.Lerp(speedLines[i].A, speedLines[i].B, 1f - k * 0.5f));
                p.Stroke();
            }
            // Shockwave.
            if (shockAt >= 0f && shockJag != null)
            {
                // The shockwave lasts a fixed 340 ms. It grows to 0.35 + 1.15·BlastRadius times
                // the avatar's larger side with an ease-out.
                float k = (ms - shockAt) / 340f;
                if (k < 1f)
                {
                    float avatarSpan = Mathf.Max(avatarRect.width, avatarRect.height);
                    float rad = avatarSpan * 0.35f + avatarSpan * s.BlastRadius * 1.15f * (1f - (1f - k) * (1f - k));
                    p.lineWidth = Mathf.Lerp(12f, 2f, k);
                    // A thick dark-red ring, then a thinner orange ring 3% inside it, both
                    // thinning and fading.
                    p.strokeColor = UITK.Alpha(DarkRed, 0.9f * (1f - k));
                    Jagged(p, target, rad, 0.18f);
                    p.lineWidth = Mathf.Lerp(5f, 0.8f, k);
                    p.strokeColor = UITK.Alpha(Orange, 1f - k);
                    Jagged(p, target, rad * 0.97f, 0.12f);
                }
            }
            // Return snap ring, around the resting logo on its position.
            if (snapRingAt >= 0f)
            {
                // The snap ring lasts 220 ms and grows from 0.6 to 1.5 times the resting logo size
                // around home.
                float k = (ms - snapRingAt) / 220f;
                if (k < 1f)
                {
                    p.lineWidth = Mathf.Lerp(4f, 0.5f, k);
                    p.strokeColor = UITK.Alpha(Orange, 1f - k);
                    p.BeginPath();
                    p.Arc(home, sBig * s0 * (0.6f + 0.9f * k), 0f, 360f);
                    p.Stroke();
                }
            }
        }

        void DrawFront(MeshGenerationContext mgc)
        {
            if (embers.Count == 0) return;
            Painter2D p = mgc.painter2D;
            bool hi = q == FuryKOSettings.Quality.High;
            for (int i = 0; i < embers.Count; i++)
            {
                Ember eb = embers[i];
                // Life progress 0..1 of this ember.
                float k = Mathf.Clamp01((nowMs - eb.Born) / eb.Life);
                Color c;
                if (eb.Ash)
                {
                    c = UITK.Alpha(new Color(0.16f, 0.13f, 0.12f), 0.85f * (1f - k));
                }
                else
                {
                    // Embers cool from hot white through yellow, orange and red to dark red,
                    // fading out over the last 20% of their life.
                    c = k < 0.25f ? Color.Lerp(HotWhite, Yellow, k / 0.25f) : k < 0.55f ? Color.Lerp(Yellow, Orange, (k - 0.25f) / 0.3f) : k < 0.8f ? Color.Lerp(Orange, Red, (k - 0.55f) / 0.25f) : Color.Lerp(Red, DarkRed, (k - 0.8f) / 0.2f);
                    c.a = k < 0.8f ? 1f : 1f - (k - 0.8f) / 0.2f;
                }
                float sp = eb.V.magnitude;
                // Below 1 unit per second the ember points along its own rotation instead of its
                // velocity.
                Vector2 v = sp > 1f ? eb.V / sp : new Vector2(Mathf.Cos(eb.Rot), Mathf.Sin(eb.Rot));
                Vector2 n = new Vector2(-v.y, v.x);
                // Stretched by speed up to 3.2 times. For example, 260 units per second doubles
                // the length.
                float len = eb.Size * (1f - k * 0.6f) * (1f + Mathf.Min(2.2f, sp / 260f));
                float wid = eb.Size * (1f - k * 0.6f) * 0.45f;
                // Only High quality draws the dark outline behind each glowing ember.
                if (hi && !eb.Ash)
                {
                    p.fillColor = UITK.Alpha(DarkRed, c.a * 0.8f);   // the dark outline that separates the glow from the background
                    Diamond(p, eb.P, v, n, len * 1.35f, wid * 1.6f);
                }
                p.fillColor = c;
                Diamond(p, eb.P, v, n, len, wid);
            }
        }

        /// <summary>An ember as a diamond stretched along its velocity.</summary>
        static void Diamond(Painter2D p, Vector2 at, Vector2 v, Vector2 n, float len, float wid)
        {
            p.BeginPath();
            // The forward tip sits at len and the back tip at 0.55·len, so the ember tapers
            // backward.
            p.MoveTo(at + v * len);
            p.LineTo(at + n * wid);
            p.LineTo(at - v * len * 0.55f);
            p.LineTo(at - n * wid);
            p.ClosePath();
            p.Fill();
        }

        void Jagged(Painter2D p, Vector2 c, float rad, float jag)
        {
            // Uses shockJag's count, one point per value.
            int n = shockJag.Length;
            p.BeginPath();
            // Running to n inclusive revisits point 0 and closes the stroke.
            for (int i = 0; i <= n; i++)
            {
                int k = i % n;
                float a = k * Mathf.PI * 2f / n;
                // Odd points get 40% of the jag, so the ring is rough but not star-shaped.
                float rr = rad * (1f + jag * shockJag[k] * (k % 2 == 0 ? 1f : 0.4f));
                Vector2 d = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rr;
                if (i == 0) p.MoveTo(d); else p.LineTo(d);
            }
            p.Stroke();
        }

        // -- Embers, trail, speed lines, flash, shake ------------------------

        /// <summary>Records the logo's path for the trail ribbon.</summary>
        void Trail(float ms)
        {
            // Called each frame of the throw, the hit stop and the overshoot, and the return.
            trail.Add(new TrailPoint { P = pos, T = ms });
            float max = Mathf.Max(1, s.TrailMs);
            while (trail.Count > 2 && ms - trail[0].T > max) trail.RemoveAt(0);
            // A hard cap of 56 points bounds the ribbon's cost on high frame rates.
            if (trail.Count > 56) trail.RemoveAt(0);
        }

        void SpeedLines(float ms)
        {
            // At most one batch every 45 ms, and none when the logo moved less than 1 unit this
            // frame.
            if (ms - lastLineMs < 45f) return;
            lastLineMs = ms;
            Vector2 v = pos - prevPos;
            if (v.sqrMagnitude < 1f) return;
            v.Normalize();
            Vector2 n = new Vector2(-v.y, v.x);
            int count = q == FuryKOSettings.Quality.High ? 3 : 2;
            for (int i = 0; i < count; i++)
            {
                // Each line starts 0.8–1.4·sBig behind the logo, offset up to 0.8·sBig sideways,
                // and points backward along the motion.
                Vector2 a = pos - v * sBig * UnityEngine.Random.Range(0.8f, 1.4f) + n * sBig * UnityEngine.Random.Range(-0.8f, 0.8f);
                speedLines.Add(new Line { A = a, B = a - v * sBig * UnityEngine.Random.Range(1.1f, 2.6f), Born = ms });
            }
        }

        int Scaled(int n)
        {
            // Scales burst sizes by EmberAmount and quality. For example, EmberAmount 1 on Low
            // turns 26 into 10.
            float a = s.EmberAmount * (q == FuryKOSettings.Quality.Low ? 0.4f : q == FuryKOSettings.Quality.High ? 1.3f : 1f);
            return Mathf.RoundToInt(n * a);
        }

        bool EmberRoll()
        {
            // A chance roll for single embers. High does not raise the odds here; it spawns more
            // often or in pairs instead.
            return UnityEngine.Random.value < s.EmberAmount * (q == FuryKOSettings.Quality.Low ? 0.4f : 1f);
        }

        void IgniteEmbers(float ms)
        {
            if (!EmberRoll()) return;
            // Spawns within half the resting logo radius and rises, since negative y points up in
            // layout space.
            Vector2 at = pos + UnityEngine.Random.insideUnitCircle * sBig * s0 * 0.5f;
            AddEmber(at, new Vector2(UnityEngine.Random.Range(-60f, 60f), UnityEngine.Random.Range(-260f, -120f)), ms, UnityEngine.Random.Range(0.6f, 1f), UnityEngine.Random.Range(3f, 6f), false);
        }

        void ShedEmbers(float ms, float carry)
        {
            // High sheds two embers per call and the other levels one.
            int n = q == FuryKOSettings.Quality.High ? 2 : 1;
            for (int i = 0; i < n; i++)
            {
                if (!EmberRoll()) continue;
                Vector2 at = pos + UnityEngine.Random.insideUnitCircle * sBig * 0.35f;
                // Takes the given share of the logo's velocity, plus random scatter up to 140.
                AddEmber(at, vel * carry + UnityEngine.Random.insideUnitCircle * 140f, ms, UnityEngine.Random.Range(0.5f, 1f), UnityEngine.Random.Range(3f, 7f), false);
            }
        }

        void BurstEmbers(Vector2 at, float ms, int n, float vMin, float vMax)
        {
            for (int i = 0; i < n; i++)
            {
                float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                // A random direction and speed, plus a bias of 80 along the throw.
                Vector2 v = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(vMin, vMax) + dir * 80f;
                AddEmber(at + UnityEngine.Random.insideUnitCircle * 6f, v, ms, UnityEngine.Random.Range(0.6f, 1.2f), UnityEngine.Random.Range(4f, 9f), false);
            }
        }

        /// <summary>Ash and embers off the burning shards.</summary>
        void ShardEmbers(float ms)
        {
            if (shards.Count == 0) return;
            // A random shard, placed where it currently flies.
            var sh = shards[UnityEngine.Random.Range(0, shards.Count)];
            Vector2 p = ShardAt(sh, out float t);
            // Ash (45%) skips EmberRoll. Glowing embers off the shards still need the roll.
            bool ash = UnityEngine.Random.value < 0.45f;
            if (!ash && !EmberRoll()) return;
            AddEmber(p + UnityEngine.Random.insideUnitCircle * 8f, new Vector2(UnityEngine.Random.Range(-40f, 40f), UnityEngine.Random.Range(-90f, -30f)), ms, UnityEngine.Random.Range(0.6f, 1f), ash ? UnityEngine.Random.Range(2f, 4f) : UnityEngine.Random.Range(3f, 5f), ash);
        }

        void AddEmber(Vector2 at, Vector2 v, float ms, float lifeShare, float size, bool ash)
        {
            // At most 200 particles are alive at once.
            if (embers.Count >= 200) return;
            // A particle's life is clipped to the time left in the play, and lives under 60 ms are
            // dropped.
            float life = Mathf.Min(s.EmberLifeMs * lifeShare, EndAt - ms);
            if (life < 60f) return;
            embers.Add(new Ember { P = at, V = v, Born = ms, Life = life, Size = size, Rot = UnityEngine.Random.Range(0f, 6.3f), Spin = UnityEngine.Random.Range(-8f, 8f), Ash = ash });
        }

        void UpdateEmbers(float ms, float dt)
        {
            // Exponential drag per frame, independent of frame rate.
            float drag = Mathf.Exp(-s.EmberDrag * dt);
            for (int i = embers.Count - 1; i >= 0; i--)
            {
                Ember eb = embers[i];
                if (ms - eb.Born >= eb.Life) { embers.RemoveAt(i); continue; }
                eb.V *= drag;
                // Buoyancy pushes toward −y, which is upward. Ash rises at a quarter of that rate.
                eb.V.y -= s.EmberBuoyancy * (eb.Ash ? 0.25f : 1f) * dt;
                // Sideways sway, a sine of time phased by each ember's rotation.
                eb.V.x += Mathf.Sin(ms * 0.012f + eb.Rot * 3f) * 60f * dt;
                eb.P += eb.V * dt;
                eb.Rot += eb.Spin * dt;
                // Ember is a struct, so the changed copy must be written back into the list.
                embers[i] = eb;
            }
        }

        // -- Flash and shake (on the animation layer) ------------------------

        void Flash(Vector2 at, float size, int ms, Color c)
        {
            // Only one flash exists; a new flash restarts the element at a new place, size and
            // color.
            flashAt = nowMs; flashMs = ms;
            flashEl.style.left = at.x; flashEl.style.top = at.y;
            flashEl.style.width = size; flashEl.style.height = size;
            flashEl.style.unityBackgroundImageTintColor = c;
        }

        void UpdateFlash(float ms)
        {
            if (flashAt < 0f) return;
            // Flash progress 0..1. The element is hidden and the flash cleared once it ends.
            float k = (ms - flashAt) / Mathf.Max(1f, flashMs);
            if (k >= 1f) { flashEl.style.opacity = 0f; flashAt = -1f; return; }
            // Opacity falls as 1 − k², held bright early and dropping late.
            flashEl.style.opacity = (1f - k * k) * (r.ReduceFlashes ? 0.6f : 1f);
            // Scales from 0.5 to 1.3 with an ease-out.
            float sc = 0.5f + 0.8f * (1f - (1f - k) * (1f - k));
            flashEl.style.scale = new Scale(new Vector3(sc, sc, 1f));
        }

        void ApplyShake(float ms)
        {
            // Skips the shake unless it started and shaking is allowed with a positive intensity.
            if (shakeAt < 0f || !r.AllowShake || s.ShakeIntensity <= 0f) return;
            float k = (ms - shakeAt) / Mathf.Max(1, s.ShakeMs);
            // Clearing the translate at the end leaves the layer where it started.
            if (k >= 1f) { fx.style.translate = new UnityEngine.UIElements.Translate(0f, 0f); shakeAt = -1f; return; }
            // 3.5 oscillations over ShakeMs with linearly decaying amplitude.
            float amp = Mathf.Sin(k * Mathf.PI * 7f) * s.ShakeIntensity * (1f - k);
            // Mostly along the throw, with a quarter of the amplitude sideways.
            Vector2 off = dir * amp + nrm * amp * 0.25f;
            fx.style.translate = new UnityEngine.UIElements.Translate(off.x, off.y);
        }

        // -- Small helpers ---------------------------------------------------

        Vector2 SafeHome(Vector2 fallback)
        {
            try
            {
                // The caller's callback may throw or return NaN before layout; either case keeps
                // the given fallback.
                Vector2 v = r.LogoCenter();
                return float.IsNaN(v.x) || float.IsNaN(v.y) ? fallback : v;
            }
            catch { return fallback; }
        }

        void Sfx(string name)
        {
            // Empty or null names play nothing.
            if (!string.IsNullOrEmpty(name)) Safe(() => r.PlaySfx?.Invoke(name));
        }

        void SetCardScale(float k)
        {
            if (r.CardScale == null) return;
            // Called every frame, so it checks for the callback directly and logs failures.
            try { r.CardScale(k); } catch (Exception e) { Debug.LogException(e); }
        }

        public void Dispose()
        {
            // Finish runs first so a running play still raises its events before the fire is
            // disposed.
            Finish();
            fire.Dispose();
        }

        static void Safe(Action a)
        {
            // Exceptions from caller callbacks are logged and do not break the frame or teardown.
            if (a == null) return;
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Center-crop uv of a w x h image inside the avatar's rect.</summary>
        Rect CoverUv(int w, int h)
        {
            // Image and avatar aspect ratios, both with a floor of 1 on the divisor.
            float aspect = (float)w / Mathf.Max(1, h);
            float want = avatarRect.width / Mathf.Max(1f, avatarRect.height);
            if (aspect > want)
            {
                // A wider image keeps full height and crops the sides. For example, a 200 × 100
                // image in a square avatar gives u = 0.5, from 0.25 to 0.75.
                float u = want / aspect;
                return new Rect((1f - u) * 0.5f, 0f, u, 1f);
            }
            // A taller image keeps full width and crops top and bottom equally.
            float v = aspect / want;
            return new Rect(0f, (1f - v) * 0.5f, 1f, v);
        }

        /// <summary>Where a ray from c at angle a leaves the card (its circle when round, else its rect).</summary>
        static Vector2 Boundary(Rect b, Vector2 c, float a, bool round)
        {
            Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            if (round)
            {
                Vector2 o = b.center;
                float r = Mathf.Min(b.width, b.height) * 0.5f;
                Vector2 m = c - o;
                float proj = Vector2.Dot(m, d), k = m.sqrMagnitude - r * r;
                // Far root of the ray and circle intersection, which is the exit point for a start
                // inside the circle. The Max clamps the discriminant at zero.
                float hit = -proj + Mathf.Sqrt(Mathf.Max(0f, proj * proj - k));
                return c + d * hit;
            }
            // The distance to the side each axis heads toward. The nearest of the two is the exit.
            // A zero component never limits.
            float tx = d.x > 0f ? (b.xMax - c.x) / d.x : d.x < 0f ? (b.xMin - c.x) / d.x : float.MaxValue;
            float ty = d.y > 0f ? (b.yMax - c.y) / d.y : d.y < 0f ? (b.yMin - c.y) / d.y : float.MaxValue;
            return c + d * Mathf.Min(tx, ty);
        }

        /// <summary>The edge points between two angles.</summary>
        static IEnumerable<Vector2> Corners(Rect b, Vector2 c, float aa, float ab, bool round)
        {
            if (round)
            {
                // Arc points every π/10 (18°) strictly between the two angles. The caller adds the
                // end points itself.
                int steps = Mathf.CeilToInt((ab - aa) / (Mathf.PI / 10f));
                for (int i = 1; i < steps; i++) yield return Boundary(b, c, Mathf.Lerp(aa, ab, i / (float)steps), true);
                yield break;
            }
            var list = new List<(float a, Vector2 p)>();
            Vector2[] pts = { new Vector2(b.xMax, b.yMax), new Vector2(b.xMin, b.yMax), new Vector2(b.xMin, b.yMin), new Vector2(b.xMax, b.yMin) };
            foreach (var pt in pts)
            {
                // Each corner's angle is unwrapped to at least aa and kept if it comes before ab.
                // Sorting then orders the kept corners along the edge.
                float a = Mathf.Atan2(pt.y - c.y, pt.x - c.x);
                while (a < aa) a += Mathf.PI * 2f;
                if (a < ab) list.Add((a, pt));
            }
            list.Sort((x, y) => x.a.CompareTo(y.a));
            foreach (var t in list) yield return t.p;
        }

        static Vector2 Bezier(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
        {
            float u = 1f - t;
            // Standard cubic Bezier in Bernstein form, where t = 0 gives a and t = 1 gives d.
            return u * u * u * a + 3f * u * u * t * b + 3f * u * t * t * c + t * t * t * d;
        }

        static float BackOut(float t, float k)
        {
            // Back-out ease on clamped t. It is 0 at t = 0 and 1 at t = 1, and rises above 1
            // between. For example, k = 1.6 and t = 0.8 give about 1.043.
            t = Mathf.Clamp01(t) - 1f;
            return t * t * ((k + 1f) * t + k) + 1f;
        }

        static VisualElement Abs()
        {
            // Ignores picking so the effect never takes input from the cards beneath it.
            return new VisualElement { pickingMode = PickingMode.Ignore, style = { position = Position.Absolute } };
        }

        static VisualElement Full()
        {
            var e = Abs();
            // Stretched to fill its parent.
            e.style.left = 0f; e.style.top = 0f; e.style.right = 0f; e.style.bottom = 0f;
            return e;
        }

        static VisualElement Fill(Sprite sprite, Color tint)
        {
            var e = Full();
            // The sprite is drawn as a tinted background, which is how the logo's layers get their
            // colors.
            e.style.backgroundImage = new StyleBackground(sprite);
            e.style.unityBackgroundImageTintColor = tint;
            return e;
        }

        /// <summary>Plays the effect in Play mode: on the combat HUD if it can, otherwise on the finisher's preview stage.</summary>
        public static void Preview(FuryKOSettings settings = null, bool invert = false, bool onStage = false, Clan clan = null)
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning("[FuryKO] The preview runs in Play mode.");
                return;
            }
            settings = settings != null ? settings : FuryKOSettings.LoadOrDefault();
            var hud = CombatHUDUITKView.Instance;
            // A false return from the HUD falls through to the preview stage.
            if (!onStage && hud != null && hud.PreviewFuryKO(settings, invert)) return;
            UltraFinisher.PreviewStage(UltraFinisherSettings.LoadOrDefault(), clan, invert, false, false, settings);
        }

        /// <summary>
        /// One piece of the avatar or its frame.
        /// </summary>
        private sealed class Shard
        {
            /// <summary>
            /// Corners relative to Home, in fan order around it.
            /// </summary>
            public Vector2[] Local;
            public Vector2[] Uv;
            /// <summary>
            /// Centroid in layer space, where the piece rests before its flight.
            /// </summary>
            public Vector2 Home;
            /// <summary>
            /// Initial velocity in units per second, before drag and gravity.
            /// </summary>
            public Vector2 Vel;
            /// <summary>
            /// Degrees per second; the sign sets the direction.
            /// </summary>
            public float Spin;
            /// <summary>
            /// Start time in ms of nowMs, or float.MaxValue until Explode.
            /// </summary>
            public float Delay;
            /// <summary>
            /// True for frame pieces, which are drawn untextured.
            /// </summary>
            public bool Frame;
        }

        /// <summary>
        /// A struct held in a list, so UpdateEmbers writes each changed copy back.
        /// </summary>
        private struct Ember
        {
            public Vector2 P;
            public Vector2 V;
            /// <summary>
            /// Spawn time and life, both in ms.
            /// </summary>
            public float Born;
            public float Life;
            public float Size;
            /// <summary>
            /// Radians. It gives the direction when the ember is nearly still and a phase for the
            /// sway.
            /// </summary>
            public float Rot;
            public float Spin;
            /// <summary>
            /// Ash is drawn gray and rises at a quarter of the buoyancy.
            /// </summary>
            public bool Ash;
        }

        private struct Line
        {
            /// <summary>
            /// A is the start behind the logo and B lies further back along the motion.
            /// </summary>
            public Vector2 A;
            public Vector2 B;
            public float Born;
        }

        private struct TrailPoint
        {
            /// <summary>
            /// The logo center and the ms it was recorded at, which set the segment's age.
            /// </summary>
            public Vector2 P;
            public float T;
        }
    }
}
