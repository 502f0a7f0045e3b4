/*
 * Holds the current locale and its translation table, a flat JSON object read from the resource
 * "Translations/<locale>" (none for English, the source language). Texts without an entry stay
 * as they are.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class TranslationMng
{
    static TranslationMng instance;
    public static TranslationMng Instance { get { return instance ?? (instance = new TranslationMng()); } }

    string locale = "en";
    Dictionary<string, object> table = new Dictionary<string, object>();

    public string GetCurrentLocale() { return locale; }

    public string GetCurrentLocaleHeader()
    {
        return locale == "en" ? "en" : locale + ",en;q=0.8";
    }

    public void SetLocale(string newLocale)
    {
        locale = newLocale;
        TextAsset asset = Resources.Load<TextAsset>("Translations/" + newLocale);
        table = (asset != null ? Json.Deserialize(asset.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
    }

    public string Translate(string text)
    {
        return text != null && table.TryGetValue(text, out object t) && t is string s ? s : text;
    }
}
