/*
 * Holds mission category ids, which differ between dev and release builds, and a numbered list of
 * player actions.
 */
using UnityEngine;

public class MissionsConfig : MonoBehaviour{
    /// <summary>
    /// These initializers run once, before the type's first static field is read, so
    /// ServerConfig.IsDevBuild() is read once and later changes to its result do not update these
    /// ids.
    /// </summary>
    public static int CLASSIC_DAILY = ServerConfig.IsDevBuild() ? 10014 : 64;
    public static int CLASSIC_WEEKLY = ServerConfig.IsDevBuild() ? 1 : 65;
    public static int CLASSIC_PERMANENT = ServerConfig.IsDevBuild() ? 2 : 66;

    public static int SEASONAL_SHORT = ServerConfig.IsDevBuild() ? 12 : 67;

    public static int SEASONAL_AVERAGE = ServerConfig.IsDevBuild() ? 10 : 68;

    public static int SEASONAL_LONG = ServerConfig.IsDevBuild() ? 11 : 69;

    public enum ACTION
    {
        NONE = 0,
        DAILY_BOX = 1,
        BUY_MARKET = 2,
        FINISH_MISSION = 3,
        EVOLVE_CARD = 4,
        PLAY_TUTORIAL = 5,
        BUY_PACK = 6,
        FIGHT_TRAINING = 7,
        FIGHT_TOURNEY = 8,
        FIGHT_EFC = 9,
        FIGHT_SURVIVOR = 10,
        FIGHT_DEATHMATCH = 11,
        FIGHT_TERMINUS = 12,
        FIGHT_RIFT = 13,

        SELL_KATE = 14,
    }

}
