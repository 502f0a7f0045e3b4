/* Stand-in for IStyle (the inline style of an element, values kept as set) and IResolvedStyle (the
   values read back plainly: the inline value or the default, sizes from the last layout pass). */
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// This stub declares only part of Unity's IStyle, so code that uses a property not listed here
    /// will not compile against it.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat opacity { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength left { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength fontSize { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor color { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleColor unityTextOutlineColor { get; set; }
        StyleFloat unityTextOutlineWidth { get; set; }
        StyleTextShadow textShadow { get; set; }
        StyleTranslate translate { get; set; }
        StyleRotate rotate { get; set; }
        StyleScale scale { get; set; }
        StyleList<FilterFunction> filter { get; set; }
    }

    /// <summary>
    /// This stub declares only part of Unity's IResolvedStyle, and its values come only from the
    /// inline style and the last layout, with no style sheets applied.
    /// </summary>
    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
        float opacity { get; }
        float width { get; }
        float height { get; }
        float top { get; }
        float left { get; }
        float paddingTop { get; }
        float paddingBottom { get; }
        float marginBottom { get; }
        float borderTopWidth { get; }
        float borderTopLeftRadius { get; }
        Color borderTopColor { get; }
        Background backgroundImage { get; }
    }

    // Unset values read back with keyword Null, as in Unity.
    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength minHeight { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleColor borderTopColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderLeftColor { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get; set; } = StyleKeyword.Null;
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; } = StyleKeyword.Null;
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; } = StyleKeyword.Null;
        public StyleColor unityTextOutlineColor { get; set; } = StyleKeyword.Null;
        public StyleFloat unityTextOutlineWidth { get; set; } = StyleKeyword.Null;
        public StyleTextShadow textShadow { get; set; } = StyleKeyword.Null;
        public StyleTranslate translate { get; set; } = StyleKeyword.Null;
        public StyleRotate rotate { get; set; } = StyleKeyword.Null;
        public StyleScale scale { get; set; } = StyleKeyword.Null;
        public StyleList<FilterFunction> filter { get; set; } = StyleKeyword.Null;
    }

    internal sealed class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement e;
        internal ResolvedStyle(VisualElement e) { this.e = e; }
        IStyle s => e.style;

        // A pixel value set inline, else the fallback (percent and keywords resolve to the fallback).
        internal static float Px(StyleLength l, float fallback) =>
            l.keyword == StyleKeyword.Undefined && l.value.unit == LengthUnit.Pixel ? l.value.value : fallback;
        static bool Set(StyleKeyword k) => k == StyleKeyword.Undefined;

        public DisplayStyle display => Set(s.display.keyword) ? s.display.value : DisplayStyle.Flex;
        // Visibility is inherited, as in USS.
        public Visibility visibility => Set(s.visibility.keyword) ? s.visibility.value
            : e.hierarchy.parent != null ? e.hierarchy.parent.resolvedStyle.visibility : Visibility.Visible;
        public float opacity => Set(s.opacity.keyword) ? s.opacity.value : 1f;
        /// <summary>
        /// Before any layout pass (layout width NaN) this falls back to an inline pixel width, so
        /// style.width = 50 reads back 50, while Unity reads the layout width alone; height works
        /// the same way.
        /// </summary>
        public float width => !float.IsNaN(e.layout.width) ? e.layout.width : Px(s.width, float.NaN);
        public float height => !float.IsNaN(e.layout.height) ? e.layout.height : Px(s.height, float.NaN);
        public float top => !float.IsNaN(e.layout.y) ? e.layout.y : Px(s.top, 0f);
        public float left => !float.IsNaN(e.layout.x) ? e.layout.x : Px(s.left, 0f);
        /// <summary>
        /// A percent padding reads back as 0 here, e.g. Length.Percent(10) gives 0, while Unity
        /// resolves it against the containing block's width.
        /// </summary>
        public float paddingTop => Px(s.paddingTop, 0f);
        public float paddingBottom => Px(s.paddingBottom, 0f);
        public float marginBottom => Px(s.marginBottom, 0f);
        public float borderTopWidth => Set(s.borderTopWidth.keyword) ? s.borderTopWidth.value : 0f;
        public float borderTopLeftRadius => Px(s.borderTopLeftRadius, 0f);
        public Color borderTopColor => Set(s.borderTopColor.keyword) ? s.borderTopColor.value : Color.clear;
        public Background backgroundImage => Set(s.backgroundImage.keyword) ? s.backgroundImage.value : default;
    }
}
