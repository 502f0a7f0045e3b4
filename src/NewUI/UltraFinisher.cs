/*
 * The finishers' preview stage. PreviewStage opens a stand-alone UI document with two cards side
 * by side and an effects layer over them; once the cards are laid out, the winner's clan logo
 * plays the Fury KO on the loser's card (the Fury KO is the one finisher this build holds), and
 * the stage closes when the effect is done. PlayFury stages a Fury KO between two cards on a layer,
 * and Layer makes a layer covering its parent, for this stage and for the combat HUD.
 */
using System;
using UI.Foundation;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public class UltraFinisher : MonoBehaviour
    {
        private UltraFinisherSettings set;
        private Clan clan;
        private bool invert;
        private FuryKOSettings fury;
        private FightCard winner, loser;
        private VisualElement layer;
        private readonly FuryKO ko = new FuryKO();

        /// <summary>
        /// invert puts the winner on the right; clan (the default clan when null) is the winner's.
        /// Its callers pass b4 and b5 as false, and the stage reads neither.
        /// </summary>
        public static void PreviewStage(UltraFinisherSettings set, Clan clan, bool invert, bool b4, bool b5, FuryKOSettings fury)
        {
            var go = new GameObject("UltraFinisher Preview");
            go.AddComponent<UIDocument>().sortingOrder = 100;
            var stage = go.AddComponent<UltraFinisher>();
            stage.set = set;
            stage.clan = clan;
            stage.invert = invert;
            stage.fury = fury;
        }

        /// <summary>Plays the Fury KO of winner's logo on loser's avatar, on layer; false when it cannot.</summary>
        internal static bool PlayFury(FuryKO ko, VisualElement layer, FightCard winner, FightCard loser, FuryKOSettings settings, Action onDone)
        {
            return ko.Play(new FuryKO.Request
            {
                Layer = layer,
                Logo = winner.LogoSprite,
                LogoSize = winner.Logo.worldBound.width,
                LogoCenter = () => layer.WorldToLocal(winner.Logo.worldBound).center,
                SetLogoVisible = v => winner.Logo.style.visibility = v ? Visibility.Visible : Visibility.Hidden,
                CardScale = k => winner.Root.style.scale = new Scale(new Vector3(k, k, 1f)),
                Avatar = loser.Avatar,
                OnDone = onDone,
            }, settings);
        }

        /// <summary>A layer covering its parent that takes no input.</summary>
        internal static VisualElement Layer(string name)
        {
            var e = new VisualElement { name = name, pickingMode = PickingMode.Ignore };
            e.style.position = Position.Absolute;
            e.style.width = Length.Percent(100f);
            e.style.height = Length.Percent(100f);
            return e;
        }

        void Start()
        {
            var stage = Layer("ultra-finisher-stage");
            Clan won = clan ?? Clan.Default;
            var left = new FightCard(stage, "left", invert ? Clan.Default : won, 25f, 30f, set.PreviewCardSize);
            var right = new FightCard(stage, "right", invert ? won : Clan.Default, 62f, 30f, set.PreviewCardSize);
            winner = invert ? right : left;
            loser = invert ? left : right;
            layer = Layer("fx-layer");
            stage.Add(layer);
            GetComponent<UIDocument>().rootVisualElement.Add(stage);
            // The cards have no geometry before the frame's layout pass, so the play starts on it.
            loser.Avatar.RegisterCallback<GeometryChangedEvent>(OnLaidOut);
        }

        void OnLaidOut(GeometryChangedEvent evt)
        {
            loser.Avatar.UnregisterCallback<GeometryChangedEvent>(OnLaidOut);
            Debug.Log("[UltraFinisher] Preview stage: Fury KO " + (invert ? "right on left" : "left on right"));
            PlayFury(ko, layer, winner, loser, fury, () =>
            {
                Debug.Log("[UltraFinisher] Preview stage done");
                Destroy(gameObject);
            });
        }

        void OnDestroy() => ko.Dispose();
    }
}
