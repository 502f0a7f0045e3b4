/*
 * A fight card built from UI Toolkit elements: a card placed on its parent (left and top in
 * percent, size in points) holding the avatar, framed by a border, and the clan's logo in its
 * top-left corner. The finisher stages build their cards from it.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UI.Foundation
{
    public sealed class FightCard
    {
        public readonly VisualElement Root, Avatar, Logo;
        public readonly Sprite LogoSprite;

        public FightCard(VisualElement parent, string name, Clan clan, float leftPct, float topPct, Vector2 size)
        {
            Root = Box(name, "fight-card", size);
            Root.style.left = Length.Percent(leftPct);
            Root.style.top = Length.Percent(topPct);

            Avatar = Box("avatar", "fight-card-avatar", size);
            Avatar.style.left = 0f;
            Avatar.style.top = 0f;
            Avatar.style.borderTopWidth = 3f;
            Avatar.style.borderTopColor = new Color(0.85f, 0.7f, 0.3f);
            Root.Add(Avatar);

            LogoSprite = clan?.Logo;
            Logo = Box("logo", "fight-card-logo", Vector2.one * Mathf.Round(size.x * 0.3f));
            Logo.style.left = 6f;
            Logo.style.top = 6f;
            if (LogoSprite != null) Logo.style.backgroundImage = new StyleBackground(LogoSprite);
            Root.Add(Logo);
            parent.Add(Root);
        }

        static VisualElement Box(string name, string cls, Vector2 size)
        {
            var e = new VisualElement { name = name, pickingMode = PickingMode.Ignore };
            e.AddToClassList(cls);
            e.style.position = Position.Absolute;
            e.style.width = size.x;
            e.style.height = size.y;
            return e;
        }
    }
}
