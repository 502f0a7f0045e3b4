/*
 * Attaches Korean, Chinese and Japanese fallback font assets to a fixed set of interface fonts, at
 * most once per run. EnsureForLanguage attaches them at once for Chinese or Korean. Otherwise the
 * work is lazy: Scan only sets the shared wanted flag when it finds CJK text, and ApplyIfWanted
 * later turns that flag into a call to Ensure. The static attached flag makes every path do
 * nothing after the first Ensure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore.Text;

namespace NewUI
{
    /// <summary>
    /// Attaches CJK glyph fallbacks to the runtime fonts.
    ///
    /// Linking a fallback changes the host font, so this only happens when
    /// it is needed: for a CJK language, or once CJK text has been seen.
    /// </summary>
    public static class CjkFonts
    {
        /// <summary>
        /// Resource paths of the fallback fonts, appended to each host's fallback table in this
        /// order; a path that fails to load is skipped.
        /// </summary>
        static readonly string[] Fallbacks =
        {
            "Fonts/NotoKR-SDF",
            "Fonts/NotoSC-SDF",
            "Fonts/MPLUS-SDF",
        };

        static readonly string[] Hosts =
        {
            "Fonts/Montserrat-SDF",
            "Fonts/Montserrat-SemiBold-SDF",
            "Fonts/Montserrat-Bold-SDF",
            "Fonts/Komikax-SDF",
        };

        public static void EnsureForLanguage(int languageIndex)
        {
            // Any other index, including one with no matching enum name, falls through and
            // attaches nothing.
            switch ((GameConfig.SUPPORTED_LANGUAGES)languageIndex)
            {
                case GameConfig.SUPPORTED_LANGUAGES.SIMPLIFIED_CHINESE:
                case GameConfig.SUPPORTED_LANGUAGES.KOREAN:
                    Ensure();
                    break;
            }
        }

        public static void Scan(string s)
        {
            // Once attached or already wanted there is nothing left to learn, so the string is not
            // walked again.
            if (attached || wanted || s == null) return;
            if (HasCjk(s)) wanted = true;
        }

        public static void ApplyIfWanted()
        {
            if (wanted && !attached) Ensure();
        }

        static bool HasCjk(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= 0x1100 && IsCjk(c)) return true;
                int hex;
                if (c == '\\' && i + 5 < s.Length && s[i + 1] == 'u' && TryHex(s, i + 2, out hex) && hex >= 0x1100 && IsCjk((char)hex))
                    return true;
            }
            return false;
        }

        static bool IsCjk(char c)
        {
            // Hangul Jamo, then CJK radicals through unified ideographs, then Hangul syllables
            // 0xAC00–0xD7AF, compatibility ideographs 0xF900–0xFAFF and fullwidth forms
            // 0xFF00–0xFFEF; for these last three, unsigned wrap-around turns a value below the
            // base into a huge number, so one comparison checks both ends.
            return (c >= 0x1100 && c <= 0x11FF) || (c >= 0x2E80 && c <= 0x9FFF) ||
                ((uint)c - 0xAC00) < 11184 || ((uint)c - 0xF900) < 512 || ((uint)c - 0xFF00) < 240;
        }

        static bool TryHex(string s, int start, out int value)
        {
            value = 0;
            // Bounds are checked by the caller; digits accumulate most significant first, so
            // "4e2d" gives 4, 78, 1250, 20013.
            for (int i = start; i < start + 4; i++)
            {
                char c = s[i];
                int d = c >= '0' && c <= '9' ? c - '0'
                      : c >= 'a' && c <= 'f' ? c - 'a' + 10
                      : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
                if (d < 0) return false;
                value = value * 16 + d;
            }
            return true;
        }

        static bool attached;
        static volatile bool wanted;

        public static void Ensure()
        {
            if (attached) return;
            // Set before loading, so if the assets are missing, later calls do not try again.
            attached = true;

            var loaded = new List<FontAsset>();
            foreach (var path in Fallbacks)
            {
                var f = Resources.Load<FontAsset>(path);
                if (f != null) loaded.Add(f);
            }

            foreach (var path in Hosts)
            {
                var host = Resources.Load<FontAsset>(path);
                if (host == null) continue;
                if (host.fallbackFontAssetTable == null) host.fallbackFontAssetTable = new List<FontAsset>();
                // The Contains check keeps a fallback that a host already lists from being added
                // twice.
                foreach (var f in loaded)
                    if (!host.fallbackFontAssetTable.Contains(f)) host.fallbackFontAssetTable.Add(f);
            }

        }
    }

}
