/*
 * Holds a card ability built from server data, a local dictionary or a single English string.
 * Description and LongDescription pick the current locale's text, fall back to English, turn
 * bracket tokens into sprite tags and cache the result. The in-battle texts arrive as plain
 * strings when SetSpecificData gets a non-dictionary value, and they are rewritten on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ability : ServerObject
{
    private int id;
    private int unlockLevel;
    protected Dictionary<string, string> description;
    protected Dictionary<string, string> longDescription;

    // The rendered Description/LongDescription text (sprite tokens rewritten) is cached against
    // the source dictionary reference and the current locale.
    private sealed class TextCache
    {
        public Dictionary<string, string> Source;
        public string Locale;
        public string Text;
    }

    /// <summary>
    /// Each cache is replaced, never edited. SetSpecificData builds a new dictionary, so the
    /// reference check in Localised discards text rendered from the old one.
    /// </summary>
    private TextCache descriptionCache;
    private TextCache longDescriptionCache;

    protected string descriptionInBattle;
    protected string longDescriptionInBattle;

    private AbilityData abilityData;
    private bool isBonus;

    public int ID { get { return id; } }
    public int UnlockLevel { get { return unlockLevel; } }

    public string Description
    {
        get { return description == null ? "" : Localised(description, ref descriptionCache); }
    }

    public string LongDescription
    {
        get { return longDescription == null ? "" : Localised(longDescription, ref longDescriptionCache); }
    }

    private static string Localised(Dictionary<string, string> source, ref TextCache cache)
    {
        string locale = TranslationMng.Instance.GetCurrentLocale();
        TextCache hit = cache;
        // Text is reused only for the same dictionary object and the same locale, so a language
        // change renders it again.
        if (hit != null && ReferenceEquals(hit.Source, source) && hit.Locale == locale) return hit.Text;

        // A missing locale falls back to "en", and if "en" is missing too the indexer throws
        // KeyNotFoundException. "[clan:x]" becomes a sprite tag named x, and "[star2]" one named
        // star2, because every "]" is rewritten before "[star".
        string text = (source.ContainsKey(locale) ? source[locale] : source["en"])
            .Replace("[clan:", "<sprite name=\"")
            .Replace("]", "\">")
            .Replace("[star", "<sprite name=\"star");

        cache = new TextCache { Source = source, Locale = locale, Text = text };
        return text;
    }
    public string DescriptionInBattle
    {
        get
        {
            // Not cached: the replacements run on every read. When the text is missing, the result
            // is T._ of "No bonus" for a bonus ability and "No ability" otherwise.
            if (descriptionInBattle == null)
            {
                if (!isBonus)
                    return T._("No ability");
                else
                    return T._("No bonus");
            }
            return descriptionInBattle
                .Replace("[clan:", "<sprite name=\"")
                .Replace("]", "\">")
                .Replace("[star", "<sprite name=\"star");
        }
    }
    public string LongDescriptionInBattle
    {
        get
        {
            if (longDescriptionInBattle == null)
            {
                if (!isBonus)
                    return T._("No ability");
                else
                    return T._("No bonus");
            }
            return longDescriptionInBattle
                .Replace("[clan:", "<sprite name=\"")
                .Replace("]", "\">")
                .Replace("[star", "<sprite name=\"star");
        }
    }

    public AbilityData AbilityData
    {
        get { return abilityData; }
    }

    public Ability(Data data, bool bonus)
    {
        SetData(data);
        isBonus = bonus;
    }

    //local
    public Ability(Dictionary<string, object> data, bool bonus)
    {
        // Every key must be present, and both description values must be Dictionary<string,
        // object>, or the indexer or ToDictionary throws. Values are stored as their ToString
        // text, and abilityData stays null.
        id = Convert.ToInt32(data["id"]);
        unlockLevel = Convert.ToInt32(data["unlockLevel"]);
        description = (data["description"] as Dictionary<string, object>).ToDictionary((k) => k.Key, (v) => v.Value.ToString());
        longDescription = (data["longDescription"] as Dictionary<string, object>).ToDictionary((k) => k.Key, (v) => v.Value.ToString());
        isBonus = bonus;
    }

    public Ability(string desc, bool bonus)
    {
        id = 0;
        unlockLevel = 0;
        // The same text fills both descriptions under "en" only, so every locale falls back to it.
        description = new Dictionary<string, string>() { { "en", desc } };
        longDescription = new Dictionary<string, string>() { { "en", desc } };
        abilityData = new AbilityData(null);
        isBonus = bonus;
    }

    protected override void SetSpecificData(string key, object value)
    {
        // Keys match case-insensitively. A dictionary value for description or longDescription is
        // a per-locale map that replaces the old one. Any other value becomes the in-battle text,
        // so one key can fill either field.
        if (key.Equals("abilityData", StringComparison.OrdinalIgnoreCase))
        {
            abilityData = new AbilityData(new Data(value));
        }
        else if (key.Equals("description", StringComparison.OrdinalIgnoreCase))
        {
            if (value is Dictionary<string, object>)
            {
                description = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> kvp in value as Dictionary<string, object>)
                {
                    description.Add(kvp.Key, kvp.Value.ToString());
                }
            }
            else
                descriptionInBattle = value.ToString();
        }
        else if (key.Equals("longDescription", StringComparison.OrdinalIgnoreCase))
        {
            if (value is Dictionary<string, object>)
            {
                longDescription = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> kvp in value as Dictionary<string, object>)
                {
                    longDescription.Add(kvp.Key, kvp.Value.ToString());
                }
            }
            else
                longDescriptionInBattle = value.ToString();
        }

        // Runs for every key, whether handled above or not.
        base.SetSpecificData(key, value);
    }

}
