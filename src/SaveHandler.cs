/*
 * The client's persistent key/value store, kept in the engine's PlayerPrefs: values are written
 * as invariant text and converted back on read. It works before the first scene loads.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class SaveHandler
{
    public static void SetValue<T>(string key, T value)
    {
        PlayerPrefs.SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    public static bool HasValue(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    // The fallback is returned for a missing key; default(T) when it is null or not a T.
    public static T GetValue<T>(string key, object fallback = null)
    {
        if (!PlayerPrefs.HasKey(key)) return fallback is T f ? f : default(T);
        return Data.Convert<T>(PlayerPrefs.GetString(key));
    }

    public static void DeleteValue(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static void SaveNow()
    {
        PlayerPrefs.Save();
    }
}
