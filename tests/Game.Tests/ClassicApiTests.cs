/*
 * Call URLs, the legacy server's OAuth 1.0 signatures and its token persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ClassicApiTests : EngineTest
{
    [Fact]
    public void CallsBuildTheirUrlFromTheName()
    {
        string api = ServerConfig.API_URL;
        try
        {
            ServerConfig.Use("http://api.game.test");
            Assert.Equal("http://api.game.test/api/discord/inviteJoin.php", new APICall("discord.inviteJoin", null).ApiURL);
            Assert.Equal("http://www.game.test/api/user/get.php", new APICall("user.get", null, null, null, true).ApiURL);
            var classic = new ClassicAPICall("user.get", null);
            Assert.Equal("http://api.game.test/classic/user/get.php", classic.ApiURL);
            Assert.Empty(classic.Parameters);
            Assert.Single(new ClassicAPIRequest().AddAPICall(classic).ApiCalls);
        }
        finally
        {
            ServerConfig.Use(api.Substring(0, api.Length - "api/".Length));
        }
    }

    static Dictionary<string, string> Params(ClassicOAuth oauth)
    {
        return Regex.Matches(oauth.BuildOAuthParams(), "(\\w+)=\"([^\"]*)\",").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
    }

    static string Hmac(string key, string text)
    {
        using var h = new HMACSHA1(Encoding.ASCII.GetBytes(key));
        return Convert.ToBase64String(h.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("+", "%2B");
    }

    [Fact]
    public void SignaturesMatchAnIndependentHmac()
    {
        var oauth = new ClassicOAuth("key", "secret");
        oauth.AddAccessToken("tok", "toksecret");
        Dictionary<string, string> p = Params(oauth);
        Assert.Equal(ServerConfig.CLASSIC_API_URL, p["oauth_realm"]);

        string url = "https://classic.game.test/user/get.php";
        string signed = "oauth_consumer_key=key&oauth_nonce=" + p["oauth_nonce"] + "&oauth_signature_method=HMAC-SHA1&oauth_timestamp="
            + p["oauth_timestamp"] + "&oauth_token=tok&oauth_token_secret=toksecret&oauth_version=1.0";
        string expected = Hmac("secret&toksecret", "POST&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(signed + "&a=1&b=2"));
        var more = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
        Assert.Equal(expected, oauth.GenerateRequestSignature(url, "post", more));

        string signedGet = Hmac("secret&toksecret", "GET&" + Uri.EscapeDataString(url) + "&"
            + Uri.EscapeDataString(signed + "&request=" + Uri.EscapeDataString("{\"x\":1}")));
        Assert.Equal(signedGet, oauth.GenerateUrbanSignature(url, "get", "{\"x\":1}"));
    }

    [Fact]
    public void TokensArePersistedAndRemoved()
    {
        var oauth = new ClassicOAuth("key", "secret");
        oauth.AddRequestToken("req", "reqsecret");
        oauth.AddAccessToken("acc", "accsecret");
        EngineHost.DataPath = DataDir;  // reloads the saved values from disk
        Assert.Equal("req", SaveHandler.GetValue<string>("REQUEST_TOKEN"));
        Assert.Equal("accsecret", SaveHandler.GetValue<string>("ACCESS_TOKEN_SECRET"));

        oauth.RemoveTokens();
        Assert.DoesNotContain("oauth_token", Params(oauth).Keys);
        Assert.EndsWith("oauth_version=\"1.0\",", oauth.BuildOAuthParams());
    }
}
