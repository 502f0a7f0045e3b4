/*
 * The fight HUD view, on its GameObject beside a UIDocument: the opponent's and the player's cards,
 * an effects layer over them and the result panel (the element named "result", hidden until a
 * result shows) with the mode's logo. Instance is the live HUD, null while no fight HUD exists.
 * TryGetResultModeLogoScreenRect gives the logo's rect in screen pixels (y down, as the panel's),
 * and PreviewFuryKO plays a Fury KO from one card onto the other.
 */
using UI.Foundation;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public class CombatHUDUITKView : MonoBehaviour
    {
        public static CombatHUDUITKView Instance { get; private set; }

        static readonly Vector2 CardSize = new Vector2(180f, 250f);

        private VisualElement root, fxLayer, result, modeLogo;
        private FightCard player, opponent;
        private readonly FuryKO fury = new FuryKO();

        void OnEnable() => Instance = this;

        void OnDisable()
        {
            if (Instance == this) Instance = null;
        }

        void OnDestroy() => fury.Dispose();

        void Start()
        {
            root = GetComponent<UIDocument>().rootVisualElement;
            var hud = UltraFinisher.Layer("combat-hud");
            // No fight fills the cards in this build: they show the default clan.
            opponent = new FightCard(hud, "opponent", Clan.Default, 58f, 10f, CardSize);
            player = new FightCard(hud, "player", Clan.Default, 26f, 52f, CardSize);
            result = UltraFinisher.Layer("result");
            result.style.display = DisplayStyle.None;
            modeLogo = new VisualElement { name = "mode-logo", pickingMode = PickingMode.Ignore };
            modeLogo.style.position = Position.Absolute;
            modeLogo.style.left = Length.Percent(44f);
            modeLogo.style.top = Length.Percent(6f);
            modeLogo.style.width = 200f;
            modeLogo.style.height = 100f;
            result.Add(modeLogo);
            hud.Add(result);
            fxLayer = UltraFinisher.Layer("fx-layer");
            hud.Add(fxLayer);
            root.Add(hud);
        }

        public bool IsResultShown => result != null && result.panel != null && result.resolvedStyle.display != DisplayStyle.None;

        public bool TryGetResultModeLogoScreenRect(out Rect r)
        {
            r = default;
            if (!IsResultShown) return false;
            Rect wb = modeLogo.worldBound;
            float panelWidth = root.worldBound.width;
            if (!(wb.width >= 1f) || !(panelWidth >= 1f)) return false;
            float k = Screen.width / panelWidth;
            r = new Rect(wb.x * k, wb.y * k, wb.width * k, wb.height * k);
            return true;
        }

        /// <summary>
        /// invert throws the opponent's logo at the player's card. The preview leaves the HUD as it
        /// found it: the defeated avatar shows again at the end.
        /// </summary>
        public bool PreviewFuryKO(FuryKOSettings settings, bool invert)
        {
            if (fxLayer == null) return false;
            FightCard winner = invert ? opponent : player, loser = invert ? player : opponent;
            return UltraFinisher.PlayFury(fury, fxLayer, winner, loser, settings, () => loser.Avatar.style.opacity = 1f);
        }
    }
}
