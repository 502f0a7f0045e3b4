/*
 * Abilities built from server data and from local data, with their localised texts.
 */
using System.Collections.Generic;
using Xunit;

public class AbilityTests : EngineTest
{
    /// <summary>
    /// Builds the per-locale text map the ability reads, with an English and a French entry.
    /// </summary>
    static Dictionary<string, object> Texts(string en, string fr)
    {
        return new Dictionary<string, object> { { "en", en }, { "fr", fr } };
    }

    [Fact]
    public void ServerDataFillsTheAbilityInTheCurrentLocale()
    {
        // Server-style data: whole numbers arrive as long, and the unlock level comes under the
        // upper-case key UNLOCKLEVEL.
        var raw = new Dictionary<string, object>
        {
            { "id", 42L }, { "UNLOCKLEVEL", 3L },
            { "description", Texts("+2 Power [clan:rustbolts] [star2]", "+2 Puissance") },
            { "longDescription", new Dictionary<string, object> { { "en", "Long" } } },
            { "abilityData", new Dictionary<string, object> { { "attributeAction", "increase" }, { "quantity", 2L } } },
        };
        // With false the description fills the out-of-battle texts; the battle test below passes
        // true and gets the reverse.
        var ability = new Ability(new Data(raw), false);

        Assert.Equal(42, ability.ID);
        Assert.Equal(3, ability.UnlockLevel);
        Assert.NotNull(ability.AbilityData);
        // Bracketed tags become sprite tags, so [clan:rustbolts] turns into a sprite named
        // rustbolts.
        Assert.Equal("+2 Power <sprite name=\"rustbolts\"> <sprite name=\"star2\">", ability.Description);

        // Texts are looked up on each read, so switching locale changes Description on the same
        // object.
        TranslationMng.Instance.SetLocale("fr");
        try
        {
            Assert.Equal("+2 Puissance", ability.Description);
            // LongDescription has only an English entry, and that entry is what comes back in
            // French.
            Assert.Equal("Long", ability.LongDescription);
        }
        finally
        {
            // Restores English even on failure, because the locale is shared with the other tests.
            TranslationMng.Instance.SetLocale("en");
        }
        // Built with false, the battle text is the fixed fallback.
        Assert.Equal("No ability", ability.DescriptionInBattle);
    }

    [Fact]
    public void InBattleTextsAndLocalAbilities()
    {
        // A plain string instead of a locale map, with true, so only the battle texts are filled.
        var battle = new Ability(new Data(new Dictionary<string, object> { { "description", "Copy: [clan:x]" } }), true);
        Assert.Equal("Copy: <sprite name=\"x\">", battle.DescriptionInBattle);
        Assert.Equal("No bonus", battle.LongDescriptionInBattle);
        Assert.Equal("", battle.Description);

        // Local data uses plain int values, the lower-camel key unlockLevel and no Data wrapper,
        // and leaves AbilityData null.
        var local = new Ability(new Dictionary<string, object>
        {
            { "id", 7 }, { "unlockLevel", 2 }, { "description", Texts("a", "b") }, { "longDescription", Texts("c", "d") },
        }, false);
        Assert.Equal(7, local.ID);
        Assert.Equal("c", local.LongDescription);
        Assert.Null(local.AbilityData);

        // The text-only constructor still creates an AbilityData.
        var plain = new Ability("Just text", false);
        Assert.Equal("Just text", plain.Description);
        Assert.NotNull(plain.AbilityData);
    }

    [Fact]
    public void AppliedDataReadsTheSameNamedFields()
    {
        // Fields are read by name: the double 2.0 gives a Quantity of 2, and the unknown key is
        // ignored.
        var applied = new AbilityAppliedData(new Data(new Dictionary<string, object>
        {
            { "playerID", 1001L }, { "attributeAffected", "power" }, { "isPermanent", true }, { "quantity", 2.0 }, { "unknown", "x" },
        }));
        Assert.Equal(1001, applied.TargetPlayerID);
        Assert.Equal("power", applied.AttributeAffected);
        Assert.True(applied.IsPermanent);
        Assert.Equal(2, applied.Quantity);
        // Null data leaves Quantity at zero.
        Assert.Equal(0, new AbilityAppliedData(null).Quantity);
    }
}
