/*
 * Applies a two-pass shader effect to UI Toolkit elements as an inline filter style. A one-off
 * static probe decides whether the shader can run at all, then each instance lazily builds one
 * material and two filter definitions that share it. ApplyFlames or ApplyBurn swaps the element's
 * filter to one of those definitions. At render time the pass callbacks copy this instance's
 * public fields and the clock into the material property block, so changing a field needs no
 * reapply. Restart sets the clock, Remove clears the style, and Dispose destroys the built objects
 * so that the next Apply rebuilds them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    /// <summary>
    /// The fire effect for a Fury KO: a UI Toolkit filter backed by the custom shader
    /// Resources/FX/FuryKOFire, with its material shared by two filters:
    ///  - ur-fury-flames (pass 0): continuous flames, driven by the flame properties below.
    ///  - ur-fury-burn (pass 1): the element burns away as Burn runs from 0 to 1.
    /// Both passes read the time elapsed since the last Restart.
    /// </summary>
    internal sealed class FuryKOFire
    {
        /// <summary>Shared shader (Resources/FX/FuryKOFire). Probed once;
        /// any failure disables the effect for good.</summary>
        public static bool Available
        {
            get
            {
                // The flag and the shader are static, so one failure, whether here or in any
                // instance's Apply, turns the effect off for every FuryKOFire.
                if (failed) return false;
                if (!shader) shader = Resources.Load<Shader>("FX/FuryKOFire");
                // isSupported is false when no subshader can run on the current graphics device;
                // caching the result in failed stops the load from being retried on every call.
                if (!shader || !shader.isSupported) { failed = true; return false; }
                return true;
            }
        }

        /// <summary>Resets the clock that both passes read as their phase.</summary>
        public void Restart() => t0 = Time.realtimeSinceStartup;

        /// <summary>The continuous fire. True when the filter is on; false when the effect
        /// is unavailable or the element is null.</summary>
        public bool ApplyFlames(VisualElement ve) => Apply(ve, true);

        /// <summary>The burn: Burn 0 is the first frame, Burn 1 the last.</summary>
        public bool ApplyBurn(VisualElement ve) => Apply(ve, false);

        /// <summary>Clears the filter from the element when it is recycled.</summary>
        public static void Remove(VisualElement ve)
        {
            if (ve == null) return;
            // StyleKeyword.Null clears the inline value back to the default.
            try { ve.style.filter = StyleKeyword.Null; } catch { }
        }

        bool Apply(VisualElement ve, bool flames)
        {
            // Checking Available first guarantees that Build never runs with a null shader.
            if (ve == null || !Available) return false;
            try
            {
                // The build is lazy and per instance. The first Apply creates the material, and
                // after Dispose or an outside Destroy, Unity's null check sees the material as
                // gone and builds again.
                if (!mat) Build();
                // The one-entry list is reused across calls, so each Apply replaces the whole
                // filter chain with exactly one function rather than appending to it; the element
                // gets a copy, so a later Apply on another element leaves its filter as it is.
                list.Clear();
                list.Add(new FilterFunction(flames ? flameDef : burnDef));
                ve.style.filter = new StyleList<FilterFunction>(new List<FilterFunction>(list));
                return true;
            }
            catch (System.Exception e)
            {
                // Anything odd disables the effect for good - never a throw per frame.
                failed = true;
                Debug.LogWarning($"[FuryKO] Fire shader unavailable: {e.Message}");
                return false;
            }
        }

        void Build()
        {
            // DontSave keeps the material, and both definitions below, out of saved scenes and
            // stops them from being unloaded with a scene, which is why Dispose has to destroy
            // them by hand.
            mat = new Material(shader) { hideFlags = HideFlags.DontSave };
            flameDef = Def("ur-fury-flames", 0, PrepareFlames);
            burnDef = Def("ur-fury-burn", 1, PrepareBurn);
        }

        FilterFunctionDefinition Def(string name, int pass, PostProcessingPass.PrepareMaterialPropertyBlockDelegate prepare)
        {
            var def = ScriptableObject.CreateInstance<FilterFunctionDefinition>();
            def.hideFlags = HideFlags.DontSave;
            def.filterName = name;
            // With no declared parameters the filter takes no arguments from the style; every
            // value reaches the shader through the prepare callback instead.
            def.parameters = new FilterParameterDeclaration[0];
            def.passes = new[]
                {
                    new PostProcessingPass
                    {
                        material = mat,
                        passIndex = pass,
                        parameterBindings = new ParameterBinding[0],
                        prepareMaterialPropertyBlockCallback = prepare,
                        applySettingsCallback = (block, ctx) =>
                        {
                            // Tells the shader how the pass's read and write spaces differ:
                            // 0 when they match, 1 when only the source is gamma, 2 when only
                            // the target is; and whether the target is written linear.
                            prepare(block, ctx.filterFunction);
                            // Example: a gamma source written to a linear target gives _GammaFix 1
                            // and _WriteLinear 1, while a gamma source written to a gamma target
                            // gives 0 and 0.
                            block.SetFloat(GammaId, ctx.readsGamma == ctx.writesGamma ? 0f
                                : ctx.readsGamma ? 1f : 2f);
                            block.SetFloat(LinearId, ctx.writesGamma ? 0f : 1f);
                        },
                    }
                };
            return def;
        }

        void PrepareFlames(MaterialPropertyBlock mpb, FilterFunction ff)
        {
            // A wind with squared length under 1e-6 falls back to straight down; any other wind is
            // normalized, so (3, 4) becomes (0.6, 0.8) and only its direction reaches the shader.
            Vector2 dir = Wind.sqrMagnitude > 1e-6f ? Wind.normalized : Vector2.down;
            mpb.SetVector(SizeId, Size(FlameSize));
            // Before any Restart, t0 is 0, so the phase is the whole time since startup.
            mpb.SetFloat(PhaseId, Time.realtimeSinceStartup - t0);
            mpb.SetVector(WindId, new Vector4(dir.x, dir.y, 0f, 0f));
            mpb.SetFloat(LengthId, Length);
            mpb.SetFloat(TurbulenceId, Turbulence);
            mpb.SetFloat(SpeedId, Speed);
            mpb.SetFloat(TemperatureId, Temperature);
            mpb.SetFloat(IntensityId, Intensity);
            mpb.SetFloat(DistortionId, Distortion);
            mpb.SetFloat(ScaleId, Scale);
        }

        void PrepareBurn(MaterialPropertyBlock mpb, FilterFunction ff)
        {
            mpb.SetVector(SizeId, Size(BurnSize));
            mpb.SetFloat(PhaseId, Time.realtimeSinceStartup - t0);
            // Burn is passed without a clamp, so values outside 0 to 1 reach the shader unchanged.
            mpb.SetFloat(BurnId, Burn);
            mpb.SetFloat(EdgeId, Edge);
            mpb.SetFloat(CharId, Char);
            mpb.SetFloat(ScaleId, BurnScale);
        }

        // Guard against a zero-area element; z/w carry the reciprocal size.
        static Vector4 Size(Vector2 s)
        {
            // Example: a size of (0, 250) becomes (1, 250, 1, 0.004), so neither reciprocal
            // divides by zero.
            s.x = Mathf.Max(1f, s.x);
            s.y = Mathf.Max(1f, s.y);
            return new Vector4(s.x, s.y, 1f / s.x, 1f / s.y);
        }

        public void Dispose()
        {
            // Nulling the fields afterwards makes the next Apply call Build again. The static
            // shader stays loaded because other instances share it.
            if (mat) Object.Destroy(mat);
            if (flameDef) Object.Destroy(flameDef);
            if (burnDef) Object.Destroy(burnDef);
            mat = null;
            flameDef = null;
            burnDef = null;
        }

        /// <summary>The flames: the element's size in px, the wind direction (normalized;
        /// a zero vector falls back to down), and the shader's flame parameters.</summary>
        public Vector2 FlameSize = new Vector2(100, 100);
        public Vector2 Wind = Vector2.down;
        public float Length = 60f;
        public float Turbulence = 1f;
        public float Speed = 3.5f;
        public float Temperature = 0.55f;
        public float Intensity = 1f;
        public float Distortion = 0.6f;
        public float Scale = 18f;

        /// <summary>The burn: progress from 0 to 1, the element's size in px, and the
        /// shader's edge, char and scale parameters.</summary>
        public float Burn;
        public Vector2 BurnSize = new Vector2(100, 100);
        public float Edge = 0.16f;
        public float Char = 0.7f;
        public float BurnScale = 14f;

        /// <summary>
        /// Shared by all instances; once failed is set, nothing resets it.
        /// </summary>
        static Shader shader;
        static bool failed;
        Material mat;
        FilterFunctionDefinition flameDef, burnDef;
        float t0;
        readonly List<FilterFunction> list = new List<FilterFunction>(1);

        static readonly int SizeId = Shader.PropertyToID("_Size");
        static readonly int PhaseId = Shader.PropertyToID("_Phase");
        static readonly int GammaId = Shader.PropertyToID("_GammaFix");
        static readonly int LinearId = Shader.PropertyToID("_WriteLinear");
        static readonly int WindId = Shader.PropertyToID("_Wind");
        static readonly int LengthId = Shader.PropertyToID("_Length");
        static readonly int TurbulenceId = Shader.PropertyToID("_Turbulence");
        static readonly int SpeedId = Shader.PropertyToID("_Speed");
        static readonly int TemperatureId = Shader.PropertyToID("_Temperature");
        static readonly int IntensityId = Shader.PropertyToID("_Intensity");
        static readonly int DistortionId = Shader.PropertyToID("_Distortion");
        static readonly int ScaleId = Shader.PropertyToID("_Scale");
        static readonly int BurnId = Shader.PropertyToID("_Burn");
        static readonly int EdgeId = Shader.PropertyToID("_Edge");
        static readonly int CharId = Shader.PropertyToID("_Char");
    }
}
