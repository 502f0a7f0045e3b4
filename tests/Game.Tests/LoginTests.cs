/*
 * The login a new player goes through, and the tokens it leaves.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class LoginTests : ServerTest
{
    [Fact]
    public void NewPlayerLogsInThroughTheBrowser()
    {
        Login();

        Assert.Equal(1001, PlayerMng.Instance.Player.ID);
        Assert.True(PlayerMng.Instance.IsConnected);
        Assert.False(string.IsNullOrEmpty(ServerMng.Instance.AccessToken));
        Assert.True(ServerMng.Instance.HasRefreshToken);
        Assert.True(DiscordConfig.Current.Enabled);
        Assert.StartsWith(ServerConfig.WEBLOGIN_URL + "?code_challenge=", Browser.LastUrl);
        // The redirect_uri is the percent-encoded loopback address with a port. The URL is
        // lowercased so the case of the escape digits does not matter.
        Assert.Contains("&redirect_uri=http%3a%2f%2f127.0.0.1%3a", Browser.LastUrl.ToLowerInvariant());
        Assert.Equal(new[] { "general.config" }, Server.ApiBatches[0]);
        // The config batch comes first, then the code-for-token exchange.
        Assert.Equal(new[] { "auth.token" }, Server.ApiBatches[1]);
        Assert.Equal("Bearer " + ServerMng.Instance.AccessToken, Server.LastAuthorization);
    }

    [Fact]
    public void StoredTokensSkipTheBrowserAndLogoutDropsThem()
    {
        Login();
        string token = ServerMng.Instance.AccessToken;
        EngineHost.DataPath = DataDir;   // a new run: the saved values come back from disk
        PlayerMng.Instance.Unload();
        // Counts the token exchanges so far. After the second login the count is unchanged,
        // because the stored tokens are used.
        int browserLogins = Server.ApiBatches.FindAll(b => b[0] == "auth.token").Count;

        Login();
        Assert.Equal(token, ServerMng.Instance.AccessToken);
        Assert.Equal(browserLogins, Server.ApiBatches.FindAll(b => b[0] == "auth.token").Count);

        ServerMng.Instance.Logout();
        Assert.Null(PlayerMng.Instance.Player);
        Assert.False(ServerMng.Instance.HasRefreshToken);
        bool failed = false;
        // After logout there is no refresh token, so RefreshTokens reports through its failure
        // callback.
        ServerMng.Instance.RefreshTokens(() => { }, () => failed = true);
        Assert.True(failed);
    }
}
