/*
 * Texts made from numbers: the time left until a timestamp ("3d 4h", "12m 5s") and a number for a
 * prize label ("1,500").
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class AcuteText
{
    /// <summary>
    /// The time left until endTimestamp in its largest units: short ("3d 4h") or long ("3 days 4
    /// hours") unit names, at most maxUnits of them (two when maxUnits is negative), zero units
    /// skipped or kept, seconds shown or dropped.
    /// </summary>
    public static string GetTimerTextFromTimestamp(long endTimestamp, bool shortUnits, int maxUnits, bool skipZeroUnits, bool withSeconds)
    {
        long left = Math.Max(0, endTimestamp - AcuteUtils.Timestamp);
        long[] amounts = { left / 86400, left / 3600 % 24, left / 60 % 60, left % 60 };
        string[] shortNames = { "d", "h", "m", "s" };
        string[] longNames = { " " + T._("days"), " " + T._("hours"), " " + T._("minutes"), " " + T._("seconds") };
        int units = maxUnits < 0 ? 2 : Math.Max(1, maxUnits);
        var parts = new List<string>();
        int first = Array.FindIndex(amounts, a => a > 0);
        if (first < 0) first = 3;
        for (int i = first; i < (withSeconds ? 4 : 3) && parts.Count < units; i++)
        {
            if (skipZeroUnits && amounts[i] == 0 && i != first) continue;
            parts.Add(amounts[i] + (shortUnits ? shortNames[i] : longNames[i]));
        }
        return parts.Count > 0 ? string.Join(" ", parts) : "0" + (shortUnits ? shortNames[2] : longNames[2]);
    }

    public static string GetCleanNumber(double value)
    {
        return value.ToString("#,0.##", CultureInfo.InvariantCulture);
    }
}
