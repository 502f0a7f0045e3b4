/*
 * Translatable writes the translated, formatted text into the text component beside it.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Writes a translation file for the fr locale under a temporary Resources root, builds labels
/// through Translatable's chain and compares the text components; the finally block sets the locale
/// back to en.
/// </summary>
public class TranslatableTests : EngineTest
{
    [Fact]
    public void WritesTranslatedTextIntoTheTextComponent()
    {
        string root = Path.Combine(DataDir, "Resources");
        Directory.CreateDirectory(Path.Combine(root, "Translations"));
        File.WriteAllText(Path.Combine(root, "Translations", "fr.json"), "{\"{0} wins\": \"{0} gagne\", \"Level {0}\": \"Niveau {0}\"}");
        EngineHost.ResourcesRoot = root;
        TranslationMng.Instance.SetLocale("fr");
        try
        {
            var go = new GameObject("label");
            TextMeshProUGUI ui = go.AddComponent<TextMeshProUGUI>();
            Translatable label = go.AddComponent<Translatable>();
            // The argument given to T_Start also fills {0} in the later T_Add segment, so both
            // translated parts receive the same value.
            label.T_Start("{0} wins", "Kate").T_Add(" - ").T_Add("Level {0}").Translate();
            Assert.Equal("Kate gagne - Niveau Kate", ui.text);

            var world = new GameObject("world");
            TextMeshPro text = world.AddComponent<TextMeshPro>();
            // X_Start turns the escaped backslash-n into a real newline, and Translatable also
            // writes into a world-space TextMeshPro, not only a TextMeshProUGUI.
            world.AddComponent<Translatable>().X_Start("Line\\none", new List<object>()).Translate();
            Assert.Equal("Line\none", text.text);
        }
        finally
        {
            // Sets the locale back to en even when an assertion fails, so later tests do not run
            // in fr.
            TranslationMng.Instance.SetLocale("en");
        }
    }
}
