/*
 * Maps each emote to a sound-effect name and to a sprite loaded from Resources by the emote's
 * numeric value.
 */
using UnityEngine;

public class EmotesConfig : MonoBehaviour
{
    public enum EMOTE
    {
        PILLZ,

        KATE_YEAH,
        KATE_PEACE,
        KATE_LOVE,
        KATE_WHAT,
        KATE_ANGRY,
        KATE_SAD,
        KATE_BOSS,

        PUKE,
        COOL,
        ANGRY,
        SAD,
        LOVE,
        YEAH,
        TAUNT,
        SWEAT,
        SURPRISED,
        SLEEP,

        ADDER_WHAT,
        DIANZI_COOL,
        GLOBUMM_YEAH,
        KRHULL_SCARED,
        MAJESTIC_HEHE,
        PULP_DAB,
        SHERAF_DISGUSTED,
        TYRES_PEACE,

        LEVEL
    }

    /// <summary>
    /// PILLZ gets an empty name, and the six listed emotes get "Emote_" plus their name plus "_*".
    /// Every other emote falls to default, e.g. COOL gives "Emote_COOL".
    /// </summary>
    public static string GetEmoteSFXName(EMOTE e)
    {
        switch (e)
        {
            case EMOTE.PILLZ:
                return "";
            case EMOTE.ADDER_WHAT:
                return "Emote_ADDER_WHAT_*";
            case EMOTE.DIANZI_COOL:
                return "Emote_DIANZI_COOL_*";
            case EMOTE.MAJESTIC_HEHE:
                return "Emote_MAJESTIC_HEHE_*";
            case EMOTE.PULP_DAB:
                return "Emote_PULP_DAB_*";
            case EMOTE.SHERAF_DISGUSTED:
                return "Emote_SHERAF_DISGUSTED_*";
            case EMOTE.TYRES_PEACE:
                return "Emote_TYRES_PEACE_*";
            default:
                return "Emote_" + System.Enum.GetName(typeof(EMOTE), e);
        }
    }

    /// <summary>
    /// The path uses the enum's number: COOL is 9 and loads "Emotes/9", so reordering EMOTE changes
    /// which sprite loads. Resources.Load returns null when nothing is found at that path.
    /// </summary>
    public static Sprite GetEmoteSprite(EMOTE e)
    {
        return Resources.Load<Sprite>("Emotes/" + ((int)e));
    }
}
