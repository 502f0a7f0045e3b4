/*
 * The game's boot from GameMng.OnEnable: saved settings, the intro, the login onto the home page,
 * the bug-report log and the daily refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests : ServerTest
{
    [Fact]
    public void BootAppliesSettingsShowsTheIntroThenLogsInOnTheHomePage()
    {
        // The settings are saved before the managers spawn, so GameMng's OnEnable reads them at
        // boot.
        SaveHandler.SetValue("SETTINGS_FPS", 144);
        SaveHandler.SetValue("SETTINGS_WINDOW_SIZE", "1920x1080");
        SaveHandler.SetValue("SETTINGS_LANGUAGE", (int)GameConfig.SUPPORTED_LANGUAGES.KOREAN);
        // InitMng is spawned first, ahead of GameMng.
        Spawn<InitMng>();
        GameMng game = Spawn<GameMng>();
        try
        {
            Assert.Equal(144, Application.targetFrameRate);
            Assert.Equal(1600, Screen.width);      // 1920x1080 does not fit the 1040-pixel work area
            Assert.Equal("ko", TranslationMng.Instance.GetCurrentLocale());
            // Choosing Korean adds the Korean font to the main font's fallback table.
            Assert.Contains(Resources.Load<UnityEngine.TextCore.Text.FontAsset>("Fonts/NotoKR-SDF"),
                Resources.Load<UnityEngine.TextCore.Text.FontAsset>("Fonts/Komikax-SDF").fallbackFontAssetTable);

            EngineHost.Run(10);
            Assert.Empty(Server.ApiBatches);        // the intro is still on
            // After the intro, login completes and sets the player.
            Assert.True(EngineHost.RunUntil(() => PlayerMng.Instance.Player != null, 3000));
            Assert.NotNull(game.ClientParameters);
            // One more step lets the home page draw before its documents are dumped.
            EngineHost.Step();
            string home = UnityEngine.UIElements.UIDump.DumpOpenDocuments();
            Assert.Contains(".home-bg", home);
            Assert.Contains("\"Rookie\"", home);
            Assert.Contains(".dock", home);
            // Login stored the client parameters, with the next daily refresh still ahead.
            Assert.True(game.ClientParameters.TimestampNextDailyRefresh > AcuteUtils.Timestamp);

            Debug.LogError("something broke");
            var boot = (BootScreens)Views.Boot;
            // Error logs are kept in the boot screen's bug-report log, tagged with their type.
            Assert.Contains(boot.BugReportLog, l => l.Contains("[TYPE] : Error") && l.Contains("something broke"));

            // Moving the daily refresh into the past triggers a refresh, which fetches the player
            // once more and sets a new future time.
            game.SetParams(new Data(new Dictionary<string, object> { { "timestampNextDailyRefresh", AcuteUtils.Timestamp - 1 } }));
            int players = Server.ApiBatches.Count(b => b[0] == "player.get");
            Assert.True(EngineHost.RunUntil(() => game.ClientParameters.TimestampNextDailyRefresh > AcuteUtils.Timestamp, 3000));
            Assert.Equal(players + 1, Server.ApiBatches.Count(b => b[0] == "player.get"));
        }
        finally
        {
            // Korean was chosen above, so English is restored for the other tests.
            TranslationMng.Instance.SetLocale("en");
        }
    }
}
