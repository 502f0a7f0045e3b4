/*
 * Declares two HUD contracts and four display enums, so screen code can drive the fight and Rift
 * HUDs without knowing which classes paint them. IFightHud covers queries, fight controls, emotes,
 * counters, number and token effects, dialogs, pillzbox, infobox, result, battle log, team panels,
 * finisher and permanent-stat effects, versus phases and two counter sequencers. IRiftHud covers
 * stat bars, banners, combat effects, side panels, map, transitions and the game-over screen. Both
 * pick the player or opponent side with a bool on each call, and many effect calls take
 * System.Action callbacks so the caller can chain its own logic after an effect step.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    /// <summary>The in-fight HUD surface (top bar / health bars / round
    /// chips / timer / result / pillzbox — everything that paints in a
    /// fight).</summary>
    public interface IFightHud
    {
        // ---- Queries ---------------------------------------------------------
        bool BlocksLegacyZoomClose { get; }
        /// <summary>
        /// These are read-only queries with no change events, so callers poll them when they need
        /// the current state.
        /// </summary>
        bool InfoOrPillzboxOpen { get; }
        /// <summary>Re-run safe-area sizing/placement on the current resolution.</summary>
        void Relayout();
        /// <summary>
        /// Exposes the UI Toolkit document behind the HUD, so callers can reach its visual tree
        /// directly.
        /// </summary>
        UnityEngine.UIElements.UIDocument Document { get; }

        // ---- Fight controls --------------------------------------------------
        void SetTutorialButtonVisible(bool show);
        /// <summary>
        /// The forfeit label text and its visibility are set by separate calls, so the text can
        /// change without toggling the control.
        /// </summary>
        void SetForfeitLabel(string text);
        void SetForfeitVisible(bool visible);

        // ---- Emotes ----------------------------------------------------------
        /// <summary>Toggle the player-side emote bubble picker (solo).</summary>
        void ToggleSoloEmotePicker();
        /// <summary>
        /// Takes the cooldown length in seconds as a float, and nothing in the contract ties it to
        /// the picker calls, so callers start it themselves.
        /// </summary>
        void StartEmoteCooldownFx(float seconds);
        void HideSoloEmotePicker();
        /// <summary>A solo emote bubble over a fighter's avatar — mine = player.</summary>
        void ShowSoloEmote(bool mine, global::EmotesConfig.EMOTE emote, int senderLevel);
        /// <summary>Pillz token shown/hidden on a fighter's avatar — mine = player.</summary>
        void SetSoloPillz(bool mine, bool show);
        /// <summary>
        /// Hides one side's bubble only, chosen by the same mine flag that ShowSoloEmote takes.
        /// </summary>
        void HideSoloEmote(bool mine);

        // ---- Round / timer / turn -------------------------------------------
        void ShowRound(int round, int maxRound);
        /// <summary>
        /// Takes text that is already formatted plus an urgent flag, so time formatting and the
        /// urgency threshold stay with the caller.
        /// </summary>
        void SetTimer(string timeText, bool urgent);
        void HideTopbarTimer();
        /// <summary>
        /// One call both selects the side and sets visibility, so hiding an indicator means passing
        /// the same side with show false.
        /// </summary>
        void ShowTurnIndicator(bool isPlayer, bool show);
        void HitAvatar(bool isPlayer);

        // ---- Pillz mode ------------------------------------------------------
        void SetPillzMode(bool isPlayer, PillzMode mode);

        // ---- Life bar --------------------------------------------------------
        void SetLifeBarTint(bool isPlayer, LifeTint tint);
        /// <summary>
        /// The now parameter is optional and defaults to false, so callers that pass only off get
        /// the default behavior.
        /// </summary>
        void SetArenaLights(bool off, bool now = false);

        // ---- Weather ---------------------------------------------------------
        void SetWeatherButton(bool show, Sprite icon);
        /// <summary>
        /// The weather panel and the ribbon each take their own text, so they can show different
        /// messages.
        /// </summary>
        void ShowWeatherPanel(string text);
        void HideWeatherPanel();
        void ShowWeatherRibbon(string text);

        // ---- Ranking ---------------------------------------------------------
        void SetRankPanelSuppressed(bool suppressed);
        /// <summary>
        /// The left ranking panel is assembled from several independent setters for visibility,
        /// survivor streak, header, timer and lines, so callers update only the part that changed.
        /// </summary>
        void SetLeftRankingVisible(bool show);
        void SetLeftRankingSurvivor(string streakText);
        void SetLeftRankingHeader(string title);
        void SetLeftRankingTimer(string text);
        /// <summary>
        /// Takes a caller-built List of ResultRankingLine entries for the ranking rows.
        /// </summary>
        void SetLeftRankingLines(System.Collections.Generic.List<ResultRankingLine> lines);
        /// <summary>
        /// The positive flag travels with the text, so the caller decides the direction of the
        /// gain.
        /// </summary>
        void ShowRankGain(string text, bool positive);

        // ---- Number FX -------------------------------------------------------
        void ShowWorldText(string text, Vector3 worldPos, FightFXsUI.TEXT_COLOR color, bool goUp, float scale);
        /// <summary>
        /// Selects one of four counters with two bools, for example isPlayer true and isLife false
        /// for the player's pillz counter.
        /// </summary>
        void ShowCounterText(string text, bool isPlayer, bool isLife, FightFXsUI.TEXT_COLOR color, bool goUp, float scale);
        void ShowUIText(string text, Vector3 uiCamWorldPos, FightFXsUI.TEXT_COLOR color, bool goUp, float scale);
        /// <summary>
        /// Returns a world position for a side's life bar, usable as a target for the world-space
        /// text and token calls.
        /// </summary>
        Vector3 LifeBarWorld3D(bool isPlayer);
        void XantiaxFlash(bool isPlayer);

        // ---- Token FX --------------------------------------------------------
        void FlyToLife(Vector3 fromWorld, bool isPlayer, Sprite sprite = null, System.Action onArrive = null);
        /// <summary>
        /// The sprite and onArrive parameters default to null, so a caller may fly a token with
        /// neither art nor callback.
        /// </summary>
        void FlyToPillz(Vector3 fromWorld, bool isPlayer, Sprite sprite = null, System.Action onArrive = null);
        /// <summary>
        /// Goes the other way from FlyToLife and FlyToPillz, starting at a counter and ending at a
        /// world point, and the sprite has no default here.
        /// </summary>
        void FlyFromCounter(bool isPlayer, bool isLife, Vector3 toWorld, Sprite sprite, System.Action onArrive = null);
        void ShowSlash(Vector3 worldPos, float scale);

        // ---- Fighter dialog -------------------------------------------------
        void ShowDialog(string text, Vector3 worldPos, bool isPlayerCard, float seconds = 4f, System.Action onTap = null);
        /// <summary>
        /// Takes no arguments, so it closes whatever fighter dialog is showing.
        /// </summary>
        void HideDialog();
        /// <summary>
        /// Unlike ShowDialog, the coach dialog has no world position, and seconds and onTap have no
        /// defaults, so every caller supplies both.
        /// </summary>
        void ShowCoachDialog(string text, float seconds, System.Action onTap);
        void HideCoachDialog();

        // ---- Narration -------------------------------------------------------
        void ToggleNarration();
        /// <summary>
        /// Narrate takes only the text, so any narration on or off state is left to
        /// ToggleNarration.
        /// </summary>
        void Narrate(string text);

        // ---- Pillzbox --------------------------------------------------------
        void ShowPillzbox(PillzBoxUI box, string cardName, string clanName, string clanCodename);
        /// <summary>
        /// keepPreview defaults to false and lets a caller close the box while keeping the preview.
        /// </summary>
        void HidePillzbox(bool keepPreview = false);
        /// <summary>
        /// Every figure and flag is computed by the caller and pushed in one call, with furyCost
        /// defaulting to 3 when it is not passed.
        /// </summary>
        void RefreshPillzbox(int basePillz, int engaged, int available,
                             int attack, int damage, bool fury, bool furyOn,
                             bool furyAvailable, bool overdose, bool overdoseOn,
                             bool canAdd, bool canRemove, int furyCost = 3);

        // ---- Infobox ---------------------------------------------------------
        void ShowInfobox(string name, string clan, string ability, string bonus, string bio, bool hideClan = false);
        /// <summary>
        /// Takes no arguments, so it closes whatever infobox is open.
        /// </summary>
        void HideInfobox();

        // ---- Round resolution ------------------------------------------------
        void ShowRoundResolve(int myAtk, int oppAtk, bool iWon, int damage, string damagedName);

        // ---- Result ----------------------------------------------------------
        bool IsResultShown { get; }
        /// <summary>
        /// Screen rect of the HUD's logo slot in panel-pixel coords.
        /// </summary>
        bool TryGetResultModeLogoScreenRect(out UnityEngine.Rect rect);
        /// <summary>
        /// Takes both the ResultUI host and the Result data, and IsResultShown reports whether a
        /// result is currently up.
        /// </summary>
        void ShowResult(ResultUI ui, Result r);
        /// <summary>
        /// The XP bar state comes in as plain ints, a level with from, to and next point values,
        /// plus the gain text and an ultra flag.
        /// </summary>
        void SetResultXP(string gainText, int level, int fromPoints, int toPoints, int nextPoints, bool ultra);
        void HideResult();
        /// <summary>
        /// A single training flag picks the waiting variant, and HideWaiting closes it.
        /// </summary>
        void ShowWaiting(bool training);
        void HideWaiting();

        // ---- Battle log ------------------------------------------------------
        void ToggleBattleLog(string logText);
        /// <summary>
        /// ToggleBattleLog and ShowBattleLog both take the log text, so opening the log always
        /// fills it, while SetBattleLogText replaces the text.
        /// </summary>
        void ShowBattleLog(string logText);
        void SetBattleLogText(string logText);
        /// <summary>
        /// Shown state is read through a method here, whereas the result screen uses the
        /// IsResultShown property.
        /// </summary>
        bool IsBattleLogShown();
        void HideBattleLog();

        // ---- Small result ----------------------------------------------------
        void ShowSmallResult(string oppName, int oppLife, int oppPillz, bool oppWin, bool oppLose, bool oppKO, string plName, int plLife, int plPillz, bool plWin, bool plLose, bool plKO, bool showSwap);
        void HideSmallResult();

        // ---- Team battle -----------------------------------------------------
        void ShowTeamMates(TeamMateInBattleUI host, string mateUrl, string oppMateUrl, bool mateIsMe);
        /// <summary>
        /// Takes no arguments, so it closes the panels opened by ShowTeamMates.
        /// </summary>
        void HideTeamMates();
        void ShowTeamHelpBubble(bool onMateSide, string text);
        void ShowTeamEmoteBubble(bool mineSide, EmotesConfig.EMOTE emote, int senderLevel);
        void ShowTeamAbilityText(bool isPlayer, string text);
        void ShowTipBox(TeamBattleTipUI box);
        /// <summary>
        /// Refreshes the tip box opened by ShowTipBox with the card name, pillz, round and fury
        /// state.
        /// </summary>
        void RefreshTipBox(string cardName, int pillz, int round, bool fury);
        void HideTipBox();

        // ---- Permanent-stat & token FX --------------------------------------
        void FxRoundCall(string text);
        /// <summary>
        /// pace defaults to 1 and is a float, so callers can scale the KO effect's speed.
        /// </summary>
        void FxKO(bool loserIsPlayer, float pace = 1f);
        void KoSlowMotion();
        void KoFinale();
        bool UltraFinisherApplies { get; }
        /// <summary>
        /// The three finisher calls share one signature, each returning a float and taking a logo
        /// renderer, art, the losing side, a Color array tint and an onHit callback.
        /// </summary>
        float FxUltraFinisher(UnityEngine.SpriteRenderer logo, UnityEngine.Sprite art,
            bool loserIsPlayer, UnityEngine.Color[] tint, System.Action onHit);
        float FxKOBoomerang(UnityEngine.SpriteRenderer logo, UnityEngine.Sprite art,
            bool loserIsPlayer, UnityEngine.Color[] tint, System.Action onHit);
        float FxFuryKO(UnityEngine.SpriteRenderer logo, UnityEngine.Sprite art,
            bool loserIsPlayer, UnityEngine.Color[] tint, System.Action onHit);
        /// <summary>
        /// The two FxFloatDelta overloads differ only in the origin, a panel position or a
        /// VisualElement anchor, and smallSuffix defaults to null.
        /// </summary>
        void FxFloatDelta(UnityEngine.Vector2 panelPos, string text,
            UnityEngine.Color color, string smallSuffix = null);
        void FxFloatDelta(UnityEngine.UIElements.VisualElement anchor, string text,
            UnityEngine.Color color, string smallSuffix = null);
        /// <summary>
        /// These variants take FightFXsUI.TEXT_COLOR instead of a raw Color and start from a world
        /// point or a counter picked by two bools.
        /// </summary>
        void FxDeltaWorld(UnityEngine.Vector3 world, string text,
            FightFXsUI.TEXT_COLOR color, string smallSuffix = null);
        void FxDeltaCounter(bool isPlayer, bool isLife, string text,
            FightFXsUI.TEXT_COLOR color, string smallSuffix = null);
        /// <summary>
        /// panelYOffset defaults to 0, and the overload below stamps at a world position instead of
        /// on a card.
        /// </summary>
        void FxStamp(bool isPlayerCard, string text, StampColor color,
            float panelYOffset = 0f);
        void FxStamp(UnityEngine.Vector3 worldPos, string text, StampColor color);
        void FxFlair(string text);
        /// <summary>
        /// Orb overloads take two panel points or two elements, and onArrive has no default.
        /// </summary>
        void FxOrb(UnityEngine.Vector2 from, UnityEngine.Vector2 to,
            UnityEngine.Color color, System.Action onArrive);
        void FxOrb(UnityEngine.UIElements.VisualElement from,
            UnityEngine.UIElements.VisualElement to,
            UnityEngine.Color color, System.Action onArrive);
        void FxShake(bool big);
        /// <summary>
        /// Takes the stop length in milliseconds as a float and a then callback for the caller's
        /// follow-up.
        /// </summary>
        void FxHitStop(float ms, System.Action then);
        void FxHurt();
        /// <summary>
        /// minMax is a string and labelOverride defaults to null, so the chip label comes from the
        /// caller.
        /// </summary>
        void FxPermChip(bool isPlayer, PermKind kind, int value, string minMax, string labelOverride = null);
        void FxPermTick(bool isPlayer, PermKind kind);
        void FxConvertOrb(bool fromPlayerCard, bool toPlayer, bool toLife, System.Action onArrive);
        void FxPermsClear();
        void FxClampBadge(bool isPlayerCard, string txt);
        void FxClampBadge(bool isPlayerCard, string txt, UnityEngine.Color bg, UnityEngine.Color fg);
        /// <summary>
        /// Corners arrive as a Func rather than an array, so they are read when the delegate is
        /// invoked, not when the call is made.
        /// </summary>
        void FxShine(System.Func<UnityEngine.Vector3[]> corners);
        void FxStopInverted(bool isPlayerCard);
        void FxFuryDelta(bool isPlayerCard);
        void FxOverdoseDelta(bool isPlayerCard);
        void FxCenterStamp(string text, StampColor color, string subtitle = null);
        void FxDayNight(bool day);
        void FxInfiltrated(bool isPlayerCard);
        /// <summary>
        /// cardHits and lifeHits set the number of hits on each target, onCardHit and onLifeHit
        /// take an int per hit, onDone takes none, pace defaults to 1 and tint to null.
        /// </summary>
        void FxVolley(UnityEngine.Vector3 fromWorld, UnityEngine.Vector3 cardWorld,
            bool loserIsPlayer, int cardHits, int lifeHits, bool fire,
            System.Action<int> onCardHit, System.Action<int> onLifeHit,
            System.Action onDone, float pace = 1f, UnityEngine.Color[] tint = null);
        void FxHeartLost(bool isPlayer);
        /// <summary>
        /// Uses the Try pattern, so a false return means the out screen point should not be used.
        /// </summary>
        bool TryGetAvatarScreenPoint(bool isPlayer, out UnityEngine.Vector2 screen);

        // ---- Versus phases ---------------------------------------------------
        void CollectChromeScreenRects(System.Collections.Generic.List<UnityEngine.Rect> into);
        /// <summary>
        /// Versus calls carry ints for pillz and attacks, while VersusSetRatio takes floats and a
        /// hot flag.
        /// </summary>
        void VersusBegin(bool tuneOut);
        void VersusSetMyPillz(int pillz, int attack);
        void VersusShowOppMystery(int baseAttack);
        void VersusRevealOppPillz(int oppAttack, bool overtake);
        void VersusSetAttacks(int myAttack, int oppAttack);
        void VersusSetFinalAttacks(int myAttack, int oppAttack);
        void VersusDissolveMystery();
        void VersusSetRatio(float myAtk, float oppAtk, bool hot);
        void VersusClashBurst();
        void VersusFury(bool isPlayer);
        void VersusVerdict(bool won);
        /// <summary>
        /// fadeMs defaults to 0 and is given in milliseconds.
        /// </summary>
        void VersusEnd(int fadeMs = 0);

        // ---- Life FX sequencer ----------------------------------------------
        bool LifeSeqActive(bool isPlayer);
        /// <summary>
        /// Begin takes the life value the sequence starts from, and LifeSeqActive reports per side
        /// whether one is running.
        /// </summary>
        void LifeSeqBegin(bool isPlayer, int fromLife);
        /// <summary>
        /// The delta is signed, so a value of -3 lowers the displayed life by three and +2 raises
        /// it by two.
        /// </summary>
        void LifeSeqApplyDelta(bool isPlayer, int signedDelta);
        void LifeSeqReconcile();
        bool LifeSeqSilent { get; }
        /// <summary>
        /// force defaults to false, and true is the caller's way to ask for clearing under the
        /// stronger mode.
        /// </summary>
        void LifeSeqClearAll(bool force = false);

        // ---- Pillz preview / spend FX ---------------------------------------
        void SetPillzPreview(int remaining);
        void ClearPillzPreview();

        /// <summary>
        /// The pillz sequencer mirrors the life one, with Begin taking the starting count and
        /// PillzSeqValue returning the current int for a side.
        /// </summary>
        void PillzSeqBegin(bool isPlayer, int fromPillz);
        int PillzSeqValue(bool isPlayer);
        void PillzSeqApplyDelta(bool isPlayer, int signedDelta);
        bool PillzSeqPrepaid(bool isPlayer);
    }

    /// <summary>The Rift HUD surface.</summary>
    public interface IRiftHud
    {
        /// <summary>World position of a stat bar (player or opponent).</summary>
        UnityEngine.Vector3 BarWorld3D(bool isPlayer);
        /// <summary>World position of the opponent shield token.</summary>
        UnityEngine.Vector3 OpponentShieldWorld3D();
        /// <summary>
        /// Takes only the side, since which bar to bump is chosen by isPlayer alone.
        /// </summary>
        void BumpLife(bool isPlayer);
        void ShowTicker(string msg);
        // ---- Number FX -------------------------------------------------------
        void ShowBarText(string text, bool isPlayer, RiftFXsUI.TEXT_COLOR color, bool goUp, float scale);
        /// <summary>
        /// These text calls use RiftFXsUI.TEXT_COLOR, not the FightFXsUI colors, so the two HUDs'
        /// color sets are not interchangeable.
        /// </summary>
        void ShowShieldText(string text, bool isPlayer, RiftFXsUI.TEXT_COLOR color, bool goUp, float scale);
        void ShowWorldText(string text, UnityEngine.Vector3 worldPos, RiftFXsUI.TEXT_COLOR color, bool goUp, float scale);
        void ShowUIText(string text, UnityEngine.Vector3 uiCamWorldPos, RiftFXsUI.TEXT_COLOR color, bool goUp, float scale);
        // ---- Dialog bubbles -------------------------------------------------
        void ShowDialog(string text, UnityEngine.Vector3 worldPos, bool isPlayerCard);
        // ---- Transition banner + fighter bubble -----------------------------
        void ShowTransitionBanner(string text, BannerKind kind, string figure = null);
        /// <summary>
        /// figure defaults to null, so a banner may show without a figure.
        /// </summary>
        void ShowFighterBubble(string text, UnityEngine.Vector3 worldPos, bool big, int holdMs = 1800);
        void HideFighterBubble();
        // ---- Combat FX -------------------------------------------------------
        void FlashDefeatAura();
        /// <summary>
        /// Takes an on flag and an optional forMs in milliseconds that defaults to 0.
        /// </summary>
        void SetDefeatAura(bool on, int forMs = 0);
        /// <summary>
        /// size defaults to 220 and is a float.
        /// </summary>
        void ShowGlitchAt(UnityEngine.Vector3 worldPos, float size = 220f);
        void ShowPerkPunch(UnityEngine.Vector3 worldPos, string label);
        void ShowClashWord(UnityEngine.Vector3 worldPos, bool won);
        void ShowImpactBurst(UnityEngine.Vector3 worldPos, bool won, float strength);
        /// <summary>
        /// Takes the card and a separate anchor Transform, while RemoveCardTag needs only the card.
        /// </summary>
        void SetCardTag(UnityEngine.Transform card, UnityEngine.Transform anchor, string text, CardTagKind kind);
        void RemoveCardTag(UnityEngine.Transform card);
        void ShowPowerGain(UnityEngine.Vector3 worldPos, string text, string glyph = null);
        /// <summary>
        /// Takes whether the rail is open and returns a bool.
        /// </summary>
        bool ApplyRailBoardZoom(bool railOpen);
        /// <summary>Fighter-info side panels: player snapshot on the left, opponent
        /// on the right. Null = clear.</summary>
        void SetRiftPlayerInfos(UR.Game.Screens.RiftHud.UITKSideInfosSnap snap);
        /// <summary>
        /// A null snap clears the opponent panel, matching the player call above.
        /// </summary>
        void SetRiftOpponentInfos(UR.Game.Screens.RiftHud.UITKSideInfosSnap snap);
        // ---- Map + transitions ----------------------------------------------
        void ShowRiftMap(RiftMapUI map);
        void HideRiftMap();
        /// <summary>
        /// Takes an onMid callback and a toFight flag that picks the transition's direction.
        /// </summary>
        void PlayRiftTransition(System.Action onMid, bool toFight);
        // ---- Result screen --------------------------------------------------
        void ShowGameOver(ResultInRiftUI ui);
        /// <summary>
        /// Takes no arguments and refreshes the game-over screen opened by ShowGameOver.
        /// </summary>
        void RefreshGameOver();
        /// <summary>
        /// Rewards arrive as a caller-built List of Reward, and XP is set separately as an int.
        /// </summary>
        void SetRiftRewards(System.Collections.Generic.List<Reward> rewards);
        void SetRiftXP(int xp);
        void HideGameOver();
        /// <summary>
        /// The Rift HUD has its own Relayout, separate from the fight HUD's.
        /// </summary>
        void Relayout();
    }

    /// <summary>
    /// Each enum member takes its default value, 0, 1, 2 and so on in order, so inserting a member
    /// shifts the numbers of every later one.
    /// </summary>
    public enum PillzMode { Normal, Consume, Dope }
    public enum LifeTint { None, Poison, Heal }
    public enum StampColor { White, Red, Blue, Gold, Green }
    public enum PermKind { Poison, Heal, Dope, Consume, Backlash, Leader }
}
