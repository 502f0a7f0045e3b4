/*
 * The chat app's settings parsed from the config, and the fallback service when none is
 * registered.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The only test here. It relies on EngineTest clearing the static service registry, which is why
/// DiscordSocial.Instance at the end finds nothing registered and falls back to NoOpDiscordSocial.
/// </summary>
public class DiscordConfigTests : EngineTest
{
    [Fact]
    public void ParsePublishesTheSectionAndSocialFallsBack()
    {
        int changed = 0;
        System.Action onChanged = () => changed++;
        // Changed is a static event, so the handler is removed in the finally block and does not
        // outlive the test.
        DiscordConfig.Changed += onChanged;
        try
        {
            DiscordConfig.Parse(new Data(new Dictionary<string, object>
            {
                { "discord", new Dictionary<string, object> { { "enabled", true }, { "applicationId", 123L }, { "playURL", "https://play.game.test" } } },
            }));
            Assert.True(DiscordConfig.Current.Enabled);
            Assert.Equal(123L, DiscordConfig.Current.ApplicationId);
            Assert.Equal("https://play.game.test", DiscordConfig.Current.PlayURL);
            Assert.Null(DiscordConfig.Current.ServerURL);

            // A section that has the enabled flag but no applicationId or URLs: the test expects
            // Enabled to read false.
            DiscordConfig.Parse(new Data(new Dictionary<string, object> { { "discord", new Dictionary<string, object> { { "enabled", true } } } }));
            Assert.False(DiscordConfig.Current.Enabled);
            DiscordConfig.Parse(null);
            // Three parses give three Changed calls, and the null parse counts as one of them.
            Assert.Equal(3, changed);
        }
        finally
        {
            DiscordConfig.Changed -= onChanged;
        }

        Assert.IsType<NoOpDiscordSocial>(DiscordSocial.Instance);
        Assert.False(DiscordSocial.Enabled);
        string failure = null;
        // The fallback never succeeds: Authorize answers through the failure callback with
        // "unavailable".
        DiscordSocial.Instance.Authorize(_ => { }, f => failure = f);
        Assert.Equal("unavailable", failure);
    }
}
