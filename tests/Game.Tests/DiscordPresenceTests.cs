/*
 * The rich presence the chat app receives, its join secret, the opt-out, and a friend's join.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// These tests drive DiscordPresenceService through a DiscordClient.ChatClient, which keeps the
/// last presence pushed to it and counts the updates.
/// </summary>
public class DiscordPresenceTests : ServerTest
{
    [Fact]
    public void PresenceFollowsThePlayerAndAJoinIsConsumed()
    {
        var chat = new DiscordClient.ChatClient();
        Services.Register<IDiscordSocial>(chat);
        Spawn<ScenesMng>();
        // HomeSection is static, so the finally block sets it back to null.
        DiscordPresenceService.HomeSection = () => "PlayView";
        try
        {
            EngineHost.RunBootMethods(typeof(DiscordPresenceService).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
            Login();
            DiscordPresenceService.OnScreenMounted("PlayView");
            // Waits up to 1000 engine steps for a presence that carries a join secret.
            Assert.True(EngineHost.RunUntil(() => chat.Presence != null && chat.Presence.JoinSecret != null, 1000));

            DiscordPresence p = chat.Presence;
            Assert.Equal("level_rookie", p.SmallImageKey);
            Assert.Equal("Level 12", p.SmallImageText);
            Assert.Equal("Looking for a fight", p.Details);
            Assert.Equal("Play", p.PlayLabel);
            Assert.EndsWith("/play?ref=1001&source=discord", p.PlayUrl);
            Assert.EndsWith("/discord", p.ServerUrl);
            Assert.Equal(DiscordMng.CurrentInvite.Secret, p.JoinSecret);
            Assert.Equal(2, p.PartyMax);
            // After 300 more steps with nothing changed, the update count must be the same.
            int updates = chat.PresenceUpdates;
            EngineHost.Run(300);
            Assert.Equal(updates, chat.PresenceUpdates);   // pushed only when it changes

            chat.RequestJoin(p.JoinSecret);
            Assert.True(EngineHost.RunUntil(() => Server.ApiBatches.Any(b => b[0] == "discord.inviteJoin"), 1000));

            // Turning the presence off clears it on the client at once and saves false under
            // DISCORD_PRESENCE.
            DiscordPresenceService.Enabled = false;
            Assert.Null(chat.Presence);
            Assert.False(SaveHandler.GetValue<bool>("DISCORD_PRESENCE"));
        }
        finally
        {
            DiscordPresenceService.HomeSection = null;
            // The invite is held statically, so it is dropped here and later tests start without
            // it.
            DiscordMng.DropInvite();
        }
    }

    [Fact]
    public void PresenceNamesTheOpenScreen()
    {
        var chat = new DiscordClient.ChatClient();
        Services.Register<IDiscordSocial>(chat);
        EngineHost.RunBootMethods(typeof(DiscordPresenceService).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
        Login();
        Assert.True(EngineHost.RunUntil(() => chat.Presence != null, 1000));
        Assert.Equal("In Clint City", chat.Presence.Details);

        View.Open<MissionsView>();
        EngineHost.Step();
        Assert.Equal("Doing missions", chat.Presence.Details);

        // The presence goes back to the home text within 200 steps, not on the same frame.
        HomeScene.Instance.OnHome();
        Assert.True(EngineHost.RunUntil(() => chat.Presence.Details == "In Clint City", 200));
    }
}
