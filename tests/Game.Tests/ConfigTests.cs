/*
 * The static configuration lookups.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

public class ConfigTests : EngineTest
{
    [Fact]
    public void LookupsMapTheirCodes()
    {
        // Grade codes are accepted in either case here: HERO gives 20 and divinity gives 100.
        Assert.Equal(20, GradesConfig.GetNextGradePercent("HERO"));
        Assert.Equal(100, GradesConfig.GetNextGradePercent("divinity"));

        Assert.Equal(RarityConfig.RARITIES.COLLECTOR, RarityConfig.ToRarity("cr"));
        // The states come back in this order, m2 included.
        Assert.Equal(new[] { "i", "rp", "m3", "m2", "s" }, RarityConfig.GetStatesWithMin("m2"));
        // The trailing flags change the name: all false on a collector s gives Golden savage, and
        // the second and third set on a rare m1 give Knight Blaze.
        Assert.Equal("Golden savage", RarityConfig.GetStateName(RarityConfig.RARITIES.COLLECTOR, "s", false, false, false, false, false));
        Assert.Equal("Knight Blaze", RarityConfig.GetStateName(RarityConfig.RARITIES.RARE, "m1", false, true, true, false, false));

        // Timeout maps to UNKNOWN, while left survives the round trip through both lookups.
        Assert.Equal(BattleConfig.GAMESTATUS.UNKNOWN, BattleConfig.GetGameStatusFromString("Timeout"));
        Assert.Equal("left", BattleConfig.GetStringFromGameStatus(BattleConfig.GetGameStatusFromString("left")));

        // The notification type comes from the numeric id: 7 and 42 here.
        Assert.Equal(AdvancedNotification.TYPE.IMMORTAL_WON, new AdvancedNotification(7, "x").Type);
        Assert.Equal(AdvancedNotification.TYPE.NEW_BLOODS_AVAILABLE, new AdvancedNotification(42, "x").Type);

        // Under the test host the platform folder resolves to Windows.
        Assert.Equal("Windows", AssetBundleConfig.GetCurrentPlatformAssetFolder());
        Assert.Equal("Emote_COOL", EmotesConfig.GetEmoteSFXName(EmotesConfig.EMOTE.COOL));
        Assert.Equal("elo", ModesConfig.GetModeCodeName(ModesConfig.EFC));
    }

    [Fact]
    public void ClubGradesTellMembersFromApplicants()
    {
        Club applicant = new Club();
        // Club reads its grade from gradeID and ClubMember from GradeId; grade 0 is an applicant
        // and grade 3 a member.
        applicant.SetData(new Data(new System.Collections.Generic.Dictionary<string, object> { { "gradeID", 0L } }));
        ClubMember veteran = new ClubMember();
        veteran.SetData(new Data(new System.Collections.Generic.Dictionary<string, object> { { "GradeId", 3L } }));

        Assert.False(ClubConfig.IsRealClubMember(applicant));
        Assert.True(ClubConfig.IsRealClubMember(veteran));
        Assert.Equal("Application pending", ClubConfig.GetPendingMembershipLabel(applicant));
        // The cast picks the Club overload, and a null club counts as no member.
        Assert.False(ClubConfig.IsRealClubMember((Club)null));
    }

    [Fact]
    public void EmoteSpriteComesFromResources()
    {
        // Loaded from Resources on request.
        Sprite cool = EmotesConfig.GetEmoteSprite(EmotesConfig.EMOTE.COOL);
        Assert.NotNull(cool);
        Assert.Equal(64, cool.texture.width);
    }

    [Fact]
    public void ResolutionChecksAndDisplayLayout()
    {
        // 1024 by 720 passes and 1280 by 719 fails, so 720 is the height floor and a width of 1024
        // is enough.
        Assert.True(GameConfig.MeetsMinimumResolution(1024, 720));
        Assert.False(GameConfig.MeetsMinimumResolution(1280, 719));
        // The test host reports one display; 1920x1080 does not fit it and 1600x900 does, as the
        // boot test relies on.
        DisplayInfo display = Assert.Single(GameConfig.DISPLAY_INFOS);
        Assert.False(GameConfig.WindowFits(1920, 1080, display));
        Assert.True(GameConfig.WindowFits(1600, 900, display));
    }

    [Fact]
    public void DevAndReleaseBuildsUseTheirOwnIds()
    {
        // Release values, from the assembly the tests already loaded.
        Assert.Equal(66, MissionsConfig.CLASSIC_PERMANENT);
        Assert.Equal(10, ModesConfig.TOURNEY);
        Assert.Equal("Tourney", ModesConfig.GetModeName(10));

        // A fresh copy of the game's assembly, started as a dev build.
        var context = new AssemblyLoadContext("dev", true);
        try
        {
            // Set before the load, so the fresh copy's static values are initialised as a dev
            // build.
            Environment.SetEnvironmentVariable("UR_DEV_BUILD", "1");
            Assembly dev = context.LoadFromAssemblyPath(typeof(ModesConfig).Assembly.Location);
            Type modes = dev.GetType("ModesConfig");
            // In the dev copy the same constants differ: TOURNEY is 13, id 10 has no mode name and
            // CLASSIC_PERMANENT is 2.
            Assert.Equal(13, modes.GetField("TOURNEY").GetValue(null));
            Assert.Equal("Unknown", modes.GetMethod("GetModeName").Invoke(null, new object[] { 10 }));
            Assert.Equal(2, dev.GetType("MissionsConfig").GetField("CLASSIC_PERMANENT").GetValue(null));
        }
        finally
        {
            // Clearing the variable and unloading the collectible context keep the dev build away
            // from other tests.
            Environment.SetEnvironmentVariable("UR_DEV_BUILD", null);
            context.Unload();
        }
    }
}
