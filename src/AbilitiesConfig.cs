/*
 * Defines, as nested enums only, the vocabulary of card ability rules: what an ability does to
 * which attribute, which side it hits, the round, position and index conditions it needs, and a
 * set of special actions. Every enum except ID_TEAMBATTLE_ABILITY starts with a zero member
 * meaning none, any or both, and an unset field of that type holds that value.
 */
using UnityEngine;

public class AbilitiesConfig : MonoBehaviour
{
    /// <summary>
    /// Members after the first take implicit values that count up by one, so inserting or
    /// reordering a member renumbers every member after it, in this enum and in the others here.
    /// </summary>
    public enum ATTRIBUTE_ACTION
    {
        NONE = 0,

        COPY,

        PROTECT,

        LIMIT,

        STOP_MODIFICATION,

        INCREASE,

        DECREASE,

        SIMPLIFY
    }

    public enum ATTRIBUTE_AFFECTED
    {
        NONE = 0,

        XP,

        POWER_AND_DAMAGES,

        POWER,

        DAMAGES,

        ATTACK,

        LIFE_AND_PILLZ,

        LIFE,

        PILLZ
    }

    public enum CURRENT_ROUND_REQUIREMENT
    {
        ANY = 0,

        SURESHOT,

        PERFECT,

        WIN,

        LOSE
    }

    /// <summary>
    /// There is no none member: KO is 0, so a default value of this type reads as KO.
    /// </summary>
    public enum ID_TEAMBATTLE_ABILITY
    {
        KO = 0,

        SURESHOT,

        PERFECT
    }

    public enum INDEX_REQUIREMENT
    {
        ANY = 0,

        SYMMETRY,

        ASYMMETRY
    }

    public enum POSITION_REQUIREMENT
    {
        ANY = 0,

        ATTACKER,

        DEFENDER
    }

    public enum PREVIOUS_ROUND_REQUIREMENT
    {
        ANY = 0,

        WIN,

        LOSE
    }
    public enum SITE_AFFECTED
    {
        BOTH = 0,

        PLAYER,

        OPPONENT
    }

    /// <summary>
    /// KO here is 25, while KO in ID_TEAMBATTLE_ABILITY is 0, and WIN is 3 in
    /// CURRENT_ROUND_REQUIREMENT but 1 in PREVIOUS_ROUND_REQUIREMENT; these enums share names, not
    /// numbers.
    /// </summary>
    public enum SPECIAL_ACTION
    {
        NONE = 0,

        INCREASE_XP,

        STRIKE_BACK,

        REMOVE_CONDITIONS,

        EXTRA_ROUND,

        STOP_ABILITY,

        STOP_BONUS,

        PROTECT_ABILITY,

        PROTECT_BONUS,

        CONVERT_DAMAGES_TO_LIFE,

        CONVERT_OPPONENT_DAMAGES_TO_LIFE,

        RECOVER_PILLZ,

        CONVERT_DAMAGES_TO_PILLZ,

        CONVERT_OPPONENT_DAMAGES_TO_PILLZ,

        COPY_BONUS,

        COPY_ABILITY,

        TIE_BREAK,

        ACTIVATE_ALL_BONUSES,

        CONVERT_POWER_TO_ATTACK,

        CONVERT_DAMAGES_TO_ATTACK,

        CONVERT_OPPONENT_POWER_TO_ATTACK,

        CONVERT_OPPONENT_DAMAGES_TO_ATTACK,

        MOCK,

        RANDOM_ABILITIES,

        CANCEL_MIN_MAX,

        KO,

        OVERDOSE
    }

}
