/* Stand-in for the UI Toolkit filter API (Unity 6.3): FilterFunction, FilterFunctionDefinition and
   its PostProcessingPass. Nothing renders, so the definitions and callbacks are only kept. */
namespace UnityEngine.UIElements
{
    public struct FilterFunction
    {
        public FilterFunctionDefinition customDefinition { get; set; }
        public FilterFunction(FilterFunctionDefinition filterDef) { customDefinition = filterDef; }
    }

    public sealed class FilterFunctionDefinition : ScriptableObject
    {
        public string filterName { get; set; }
        public FilterParameterDeclaration[] parameters { get; set; }
        public PostProcessingPass[] passes { get; set; }
    }

    /// <summary>
    /// Both structs are empty in this stub, while Unity's hold the data of a filter parameter and
    /// of its binding.
    /// </summary>
    public struct FilterParameterDeclaration { }
    public struct ParameterBinding { }

    public struct FilterPassContext
    {
        public FilterFunction filterFunction { get; internal set; }
        public bool readsGamma { get; internal set; }
        public bool writesGamma { get; internal set; }
    }

    public struct PostProcessingPass
    {
        public delegate void PrepareMaterialPropertyBlockDelegate(MaterialPropertyBlock mpb, FilterFunction func);
        public delegate void ApplyFilterPassSettingsDelegate(MaterialPropertyBlock mpb, FilterPassContext context);

        public Material material { get; set; }
        public int passIndex { get; set; }
        public ParameterBinding[] parameterBindings { get; set; }
        public PrepareMaterialPropertyBlockDelegate prepareMaterialPropertyBlockCallback { get; set; }
        public ApplyFilterPassSettingsDelegate applySettingsCallback { get; set; }
    }
}
