/*
 * Defines card rarities and skin state codes and turns them into names and colours. STATES ranks
 * the codes from best to worst, and GetStatesWithMin trims that list from below. GetSkinName and
 * GetStateName map codes to names through T._, and ToRarity parses rarity letters. The colour
 * helpers return fixed RGB values.
 */
using System.Collections.Generic;
using UnityEngine;

public class RarityConfig : MonoBehaviour
{
    public enum RARITIES
    {
        COMMON=0,
        UNCOMMON=1,
        RARE=2,
        COLLECTOR=3,
        LEGENDARY=4
    }

    /// <summary>
    /// Best to worst level of display
    /// "" -> basic | p -> prismatic | s -> savage | m1 -> sapphire | m2 -> platinum | m3 -> spectrum  | rp -> rampage | i -> legacy
    /// These index are sorted by desired order
    /// </summary>
    public static List<string> STATES = new List<string> { "i", "rp", "m3", "m2", "m1", "s", "p", "" };

    /// Golden skin codes.
    public const string SKIN_GOLDEN = "g";
    /// <summary>
    /// Used as a case label below, while GetSkinName matches the golden code as the literal "g",
    /// which is the same value as SKIN_GOLDEN.
    /// </summary>
    public const string SKIN_GOLDEN_SAVAGE = "gs";

    /// <summary>
    /// Returns the given state with its first letter in upper case.
    /// </summary>
    public static string StateSuffix(string state)
    {
        // Upper-cases with the invariant culture, e.g. "m1" gives "M1" and "rp" gives "Rp"; null
        // or empty gives "".
        if (string.IsNullOrEmpty(state))
            return "";
        return char.ToUpperInvariant(state[0]) + state.Substring(1);
    }

    /// <summary>
    /// Returns the list of states without those below the given minimum state.
    /// For example, passing "m1" returns ["i", "rp", "m3", "m2", "m1", "s"].
    /// </summary>
    public static List<string> GetStatesWithMin(string minState)
    {
        // Works on a copy, so STATES itself never changes; List.Remove drops the first match and
        // does nothing when the item is absent.
        List<string> result = new List<string>(STATES);

        switch (minState)
        {
            case "":
                return result;
            case "p":
                result.Remove("");
                return result;
            case "m1":
                result.Remove("");
                result.Remove("p");
                return result;
            // Example: "m2" removes "", "p" and "m1", leaving ["i", "rp", "m3", "m2", "s"].
            case "m2":
                result.Remove("");
                result.Remove("p");
                result.Remove("m1");
                return result;
            case "m3":
                result.Remove("");
                result.Remove("p");
                result.Remove("m1");
                result.Remove("m2");
                return result;
            // Any other value, null included, returns the full copy.
            default:
                return result;
        }
    }

    public static string GetSkinName(string skin)
    {
        switch (skin)
        {
            case "i": return T._("Immortal legacy edition");
            case "rp": return T._("Rampage");
            case "m3": return T._("Wonder spectrum");
            case "m2": return T._("Frost Platinum");
            case "m1": return T._("Sapphire deep blue");
            case "g": return T._("Golden aura");
            case SKIN_GOLDEN_SAVAGE: return T._("Golden savage");
            case "p": return T._("Prismatic");
            case "s": return T._("Savage");
        }
        return T._("Classic");
    }

    public static string GetStateName(RARITIES rarity, string state, bool meteora, bool leader, bool oculus, bool noel, bool miss)
    {
        // Only "m1" can leave the switch: with meteora it returns "Andromeda", otherwise it breaks
        // to the flag checks below. Every other state returns inside the switch.
        switch (state)
        {
            case "m1":
                if (meteora) return T._("Andromeda");
                break;
            case "p":
                // COLLECTOR cards get golden names: "p" becomes "g" and "s" becomes "gs".
                return GetSkinName((rarity == RARITIES.COLLECTOR) ? "g" : state);
            case "s":
                return GetSkinName((rarity == RARITIES.COLLECTOR) ? SKIN_GOLDEN_SAVAGE : state);
            default:
                return GetSkinName(state);
        }

        // Checked in this order, so "m1" with both leader and oculus set gives "Knight Blaze";
        // with no flag set and a non-legendary rarity, it ends at GetSkinName("m1").
        if (leader) return T._("Knight Blaze");
        if (oculus) return T._("Void");
        if (noel) return T._("Cold");
        if (miss) return T._("Glam");
        if (rarity == RARITIES.LEGENDARY) return T._("Arcade");
        return GetSkinName(state);
    }

    public static RARITIES ToRarity(string r)
    {
        switch (r)
        {
            case "c":
                return RARITIES.COMMON;
            case "u":
                return RARITIES.UNCOMMON;
            case "r":
                return RARITIES.RARE;
            case "cr":
                return RARITIES.COLLECTOR;
            case "l":
                return RARITIES.LEGENDARY;
        }
        // Unlisted codes and null also give COMMON, so the result cannot tell them apart from "c".
        return RARITIES.COMMON;
    }

    /// <summary>
    /// The three-argument Color constructor sets alpha to 1; values outside the enum fall through
    /// to new Color(), with every component 0.
    /// </summary>
    public static Color GetRarityColor(RARITIES rarity)
    {
        switch (rarity)
        {
            case RARITIES.COMMON:
                return new Color(0.33f, 0.27f, 0.17f);
            case RARITIES.UNCOMMON:
                return new Color(0.29f, 0.32f, 0.36f);
            case RARITIES.RARE:
                return new Color(1.0f, 0.58f, 0.03f);
            case RARITIES.COLLECTOR:
                return new Color(0.94f, 0.88f, 0.19f);
            case RARITIES.LEGENDARY:
                return new Color(0.47f, 0.09f, 0.85f);
        }
        return new Color();
    }

    public static Color GetLeaderColor()
    {
        return new Color(0.78f, 0.04f, 0.0f);
    }

    public static Color GetOculusColor()
    {
        return new Color(0.075f, 0.05f, 0.05f);
    }
}
