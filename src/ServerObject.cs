/*
 * Base of the models built from server data. SetData walks the Data's key/value pairs and hands
 * each to SetSpecificData, whose base version fills the instance field of the same name
 * (case-insensitive, private fields of the runtime type included), converting numbers, and skips
 * values that do not fit the field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class ServerObject
{
    const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;

    public ServerObject()
    {
    }

    public void SetData(Data data)
    {
        if (data == null) return;
        foreach (KeyValuePair<string, object> pair in data.Pairs)
            SetSpecificData(pair.Key, pair.Value);
    }

    protected virtual void SetSpecificData(string key, object value)
    {
        for (Type type = GetType(); type != null && type != typeof(ServerObject); type = type.BaseType)
        {
            FieldInfo field = type.GetField(key, FieldFlags | BindingFlags.DeclaredOnly);
            if (field == null) continue;
            object converted = ConvertTo(value, field.FieldType);
            if (converted != null || (value == null && !field.FieldType.IsValueType)) field.SetValue(this, converted);
            return;
        }
    }

    // The value as the field's type, or null when it does not fit.
    static object ConvertTo(object value, Type type)
    {
        if (value == null) return null;
        if (type.IsInstanceOfType(value)) return value;
        if (value is Dictionary<string, object> || value is List<object>) return null;
        try
        {
            if (type.IsEnum) return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(value));
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
