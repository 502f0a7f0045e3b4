/*
 * Small shared helpers: the current Unix time in seconds, and percent-escaping that also works
 * for very long strings, escaped in chunks that never split a surrogate pair.
 */
using System;
using System.Text;

public static class AcuteUtils
{
    const int EscapeChunk = 32000;

    public static long Timestamp
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    public static string EscapeDataLongString(string s)
    {
        StringBuilder sb = new StringBuilder();
        int i = 0;
        while (i < s.Length)
        {
            int len = Math.Min(EscapeChunk, s.Length - i);
            if (i + len < s.Length && char.IsHighSurrogate(s[i + len - 1])) len--;
            sb.Append(Uri.EscapeDataString(s.Substring(i, len)));
            i += len;
        }
        return sb.ToString();
    }
}
