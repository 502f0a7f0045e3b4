/*
 * Wraps one parsed JSON value from a server reply, usually an object. Get<T> converts MiniJSON's
 * long/double/bool/string values to the asked type and gives default(T) for a missing key, a null
 * value or a value that does not convert, so callers can read keys without checking Exist first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class Data
{
    private readonly object raw;
    private readonly Dictionary<string, object> dict;

    public Data(object raw)
    {
        this.raw = raw;
        dict = raw as Dictionary<string, object>;
    }

    public object Raw { get { return raw; } }

    // The key/value pairs of an object; empty for any other value.
    public IEnumerable<KeyValuePair<string, object>> Pairs
    {
        get { return dict ?? new Dictionary<string, object>(); }
    }

    public bool IsNull() { return raw == null; }

    public bool Exist(string key) { return dict != null && dict.ContainsKey(key); }

    public object Get(string key)
    {
        return dict != null && dict.TryGetValue(key, out object value) ? value : null;
    }

    public T Get<T>(string key)
    {
        return Convert<T>(Get(key));
    }

    public Data GetData(string key) { return new Data(Get(key)); }

    // Converts a MiniJSON value to T: numbers through Convert, never a cast; default(T) when it
    // does not fit.
    public static T Convert<T>(object value)
    {
        if (value == null) return default(T);
        if (value is T t) return t;
        try
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return default(T);
        }
    }
}
