/*
 * The chat-service calls, the link going through the two-factor grace.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class DiscordApiTests : ServerTest
{
    static VisualElement TwoFactorPopup()
    {
        // Looks through every active UIDocument for an element with the twofa class, giving null
        // while no such popup is open.
        return Object.FindObjectsOfType<UIDocument>(false).Select(d => d.rootVisualElement.Q(null, "twofa")).FirstOrDefault(e => e != null);
    }

    static void Click(VisualElement button)
    {
        // A pooled click event aimed at the button; disposing it returns the event to the pool.
        using (ClickEvent e = ClickEvent.GetPooled())
        {
            e.target = button;
            button.SendEvent(e);
        }
    }

    /// <summary>
    /// Fixed authorisation values; only the redirect URI comes from the config.
    /// </summary>
    static DiscordAuthCode Auth() => new DiscordAuthCode { Code = "c", CodeVerifier = "v", RedirectUri = DiscordConfig.RedirectUri };

    [Fact]
    public void LinkAsksForTheTwoFactorCodeAndRetriesWithIt()
    {
        Login();
        // The server refuses discord.link until it receives this code.
        Server.Require2FA("discord.link", "123456");
        DiscordToken token = null;
        // The first attempt is refused and opens the code popup instead of calling either
        // callback.
        DiscordApi.Link(Auth(), t => token = t, e => Assert.Fail("link failed: " + e));
        Assert.True(EngineHost.RunUntil(() => TwoFactorPopup() != null));

        VisualElement popup = TwoFactorPopup();
        popup.Q<TextField>().value = "123456";
        // Validate sends the link again with the typed code.
        Click(popup.Query<Button>().ToList().First(b => b.text == "Validate"));
        Assert.True(EngineHost.RunUntil(() => token != null));
        Assert.True(token.Rewarded);
        Assert.False(string.IsNullOrEmpty(token.AccessToken));
        // The popup closes once the retry succeeds.
        Assert.Null(TwoFactorPopup());
        // One refused link post and one accepted retry.
        Assert.Equal(2, Server.ApiBatches.Count(b => b[0] == "discord.link"));
    }

    [Fact]
    public void TheOtherChoicesHandBackTheFirstAnswer()
    {
        Login();
        Server.Require2FA("discord.link", "123456");
        // Each choice runs its own link attempt against the same requirement.
        foreach (string choice in new[] { "Not now", "Cancel" })
        {
            Error error = null;
            DiscordApi.Link(Auth(), t => Assert.Fail("linked without a code"), e => error = e);
            Assert.True(EngineHost.RunUntil(() => TwoFactorPopup() != null));
            // Either choice closes the popup without retrying and passes the refusal, error 6, to
            // the failure callback.
            Click(TwoFactorPopup().Query<Button>().ToList().First(b => b.text == choice));
            Assert.True(EngineHost.RunUntil(() => error != null));
            Assert.Equal(6, error.ID);
        }
        // One post per choice, with no retry for either.
        Assert.Equal(2, Server.ApiBatches.Count(b => b[0] == "discord.link"));
    }

    [Fact]
    public void TokenAndInvitesMapTheServersAnswers()
    {
        Login();
        Error notLinked = null;
        // Before any link, asking for a token fails with error 7.
        DiscordApi.Token(t => Assert.Fail("token before link"), e => notLinked = e);
        Assert.True(EngineHost.RunUntil(() => notLinked != null));
        Assert.Equal(7, notLinked.ID);

        DiscordToken linked = null, token = null;
        // A null failure callback is accepted.
        DiscordApi.Link(Auth(), t => linked = t, null);
        Assert.True(EngineHost.RunUntil(() => linked != null));
        DiscordApi.Token(t => token = t, null);
        DiscordInvite invite = null;
        DiscordApi.InviteCreate(i => invite = i, null);
        Assert.True(EngineHost.RunUntil(() => token != null && invite != null));
        // The token's expiry lies in the future.
        Assert.True(token.ExpiresAt > AcuteUtils.Timestamp);
        Assert.EndsWith("?join=" + invite.Secret, invite.JoinURL);

        DiscordInviteHost host = null;
        // Joining one's own invite returns the logged-in player as host, while an unknown secret
        // gives error 8.
        DiscordApi.InviteJoin(invite.Secret, h => host = h, null);
        Error unknown = null;
        DiscordApi.InviteJoin("nope", h => { }, e => unknown = e);
        Assert.True(EngineHost.RunUntil(() => host != null && unknown != null));
        Assert.Equal(1001, host.HostId);
        Assert.Equal("Rookie", host.HostName);
        Assert.Equal(8, unknown.ID);

        // With the server stopped, the failure callback gets a null error, unlike the server's
        // refusals above.
        Server.Stop();
        bool transportFailed = false;
        DiscordApi.Token(t => { }, e => transportFailed = e == null);
        Assert.True(EngineHost.RunUntil(() => transportFailed));
    }
}
