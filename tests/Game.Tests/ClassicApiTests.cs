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
        // Saved so the finally block can point the calls back at the usual server.
        string api = ServerConfig.API_URL;
        try
        {
            ServerConfig.Use("http://api.game.test");
            // The dotted name becomes a path: discord.inviteJoin maps to
            // api/discord/inviteJoin.php under the API host.
            Assert.Equal("http://api.game.test/api/discord/inviteJoin.php", new APICall("discord.inviteJoin", null).ApiURL);
            // With the fifth argument true, the same kind of path is built on the www host
            // instead.
            Assert.Equal("http://www.game.test/api/user/get.php", new APICall("user.get", null, null, null, true).ApiURL);
            var classic = new ClassicAPICall("user.get", null);
            // Classic calls use the classic folder on the API host and start with no parameters.
            Assert.Equal("http://api.game.test/classic/user/get.php", classic.ApiURL);
            Assert.Empty(classic.Parameters);
            Assert.Single(new ClassicAPIRequest().AddAPICall(classic).ApiCalls);
        }
        finally
        {
            // API_URL ends in api/ while Use takes the base address, so the suffix is cut off
            // first.
            ServerConfig.Use(api.Substring(0, api.Length - "api/".Length));
        }
    }

    static Dictionary<string, string> Params(ClassicOAuth oauth)
    {
        // Reads back the name="value", pairs that BuildOAuthParams last produced.
        return Regex.Matches(oauth.BuildOAuthParams(), "(\\w+)=\"([^\"]*)\",").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
    }

    static string Hmac(string key, string text)
    {
        // An HMAC-SHA1 computed apart from the game; only + in the Base64 is escaped, to %2B, as
        // in the game's signatures.
        using var h = new HMACSHA1(Encoding.ASCII.GetBytes(key));
        return Convert.ToBase64String(h.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("+", "%2B");
    }

    [Fact]
    public void SignaturesMatchAnIndependentHmac()
    {
        var oauth = new ClassicOAuth("key", "secret");
        oauth.AddAccessToken("tok", "toksecret");
        string url = "https://classic.game.test/user/get.php";
        var more = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
        // The method is passed in lower case; the expected base string uses POST, so it is
        // upper-cased when signed.
        string signature = oauth.GenerateRequestSignature(url, "post", more);
        // The sent parameters carry the token but never its secret, and each signature its own nonce.
        Dictionary<string, string> p = Params(oauth);
        Assert.Equal(ServerConfig.CLASSIC_API_URL, p["oauth_realm"]);
        Assert.DoesNotContain("oauth_token_secret", p.Keys);
        // The OAuth parameters in name order, with the nonce and timestamp taken from what was
        // sent, since both change with each signature.
        string Signed(Dictionary<string, string> q) => "oauth_consumer_key=key&oauth_nonce=" + q["oauth_nonce"]
            + "&oauth_signature_method=HMAC-SHA1&oauth_timestamp=" + q["oauth_timestamp"] + "&oauth_token=tok&oauth_version=1.0";
        // The key is the consumer secret, an ampersand, then the token secret. The base string is
        // the method, the escaped URL and the escaped parameters, with a and b after the OAuth
        // ones.
        Assert.Equal(Hmac("secret&toksecret", "POST&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(Signed(p) + "&a=1&b=2")), signature);

        // The Urban form signs a body as the request parameter, escaped once as a value and again
        // inside the base string.
        signature = oauth.GenerateUrbanSignature(url, "get", "{\"x\":1}");
        Dictionary<string, string> next = Params(oauth);
        Assert.NotEqual(p["oauth_nonce"], next["oauth_nonce"]);
        Assert.Equal(Hmac("secret&toksecret", "GET&" + Uri.EscapeDataString(url) + "&"
            + Uri.EscapeDataString(Signed(next) + "&request=" + Uri.EscapeDataString("{\"x\":1}"))), signature);
    }

    [Fact]
    public void TokensArePersistedAndRemoved()
    {
        var oauth = new ClassicOAuth("key", "secret");
        oauth.AddRequestToken("req", "reqsecret");
        oauth.AddAccessToken("acc", "accsecret");
        EngineHost.DataPath = DataDir;  // reloads the saved values from disk
        Assert.Equal("req", SaveHandler.GetValue<string>("REQUEST_TOKEN"));
        // The token values were written to disk as they were added.
        Assert.Equal("accsecret", SaveHandler.GetValue<string>("ACCESS_TOKEN_SECRET"));

        oauth.RemoveTokens();
        // After RemoveTokens no token is sent, and the parameter list ends with the version,
        // trailing comma included.
        Assert.DoesNotContain("oauth_token", Params(oauth).Keys);
        Assert.EndsWith("oauth_version=\"1.0\",", oauth.BuildOAuthParams());
    }
}
