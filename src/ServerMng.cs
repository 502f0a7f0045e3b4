/*
 * Holds the login and talks to the server about it. Connect loads the general config, then loads
 * the player with the stored tokens, or first runs the browser login: a PKCE challenge goes to the
 * web login page, whose redirect reaches LoopbackLogin, and the code is exchanged for tokens by an
 * auth. call. The tokens are kept through SaveHandler; RefreshTokens renews them, with one refresh
 * in flight answering every caller, and Logout drops them.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs the client's login and keeps its tokens in the persistent store. Connect applies the
/// general config, then either loads the player when a refresh token is stored, or starts the
/// browser login, whose loopback redirect hands back a code that ExchangeCode trades for tokens
/// before loading the player. RefreshTokens gathers every caller's callbacks on two shared
/// delegates and sends a refresh call only while none is in flight. EndRefresh resets that shared
/// state and then answers the callers.
/// </summary>
public class ServerMng : MonoBehaviour
{
    public static ServerMng Instance { get; private set; }

    const string ACCESS_TOKEN_KEY = "API_ACCESS_TOKEN";
    const string REFRESH_TOKEN_KEY = "API_REFRESH_TOKEN";

    public string AccessToken { get { return SaveHandler.GetValue<string>(ACCESS_TOKEN_KEY); } }
    public bool HasRefreshToken { get { return !string.IsNullOrEmpty(SaveHandler.GetValue<string>(REFRESH_TOKEN_KEY)); } }

    void Awake()
    {
        Instance = this;
    }

    public void Connect()
    {
        API.DoSingleApiCall(new APICall("general.config", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) { Debug.LogError("[ServerMng] general.config refused: " + errors.Errors[0]); return; }
            if (GameMng.Instance != null) GameMng.Instance.SetParams(data);
            DiscordConfig.Parse(data);
            // Only the refresh token decides here; a stored access token with no refresh token
            // still goes to Login.
            if (HasRefreshToken) PlayerMng.Instance.LoadPlayer(gameObject);
            else Login();
        }, error => Debug.LogError("[ServerMng] cannot reach the server: " + error)));
    }

    void Login()
    {
        // The verifier never leaves this method except in ExchangeCode's call; only its SHA-256
        // challenge goes into the login URL, and the server can then match the two.
        string verifier = RandomToken(32);
        string state = RandomToken(16);
        string challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        LoopbackLogin.PreparePage();
        string redirect = null;
        // redirect is declared first so the callback can capture the variable that Start's return
        // value is assigned to.
        redirect = LoopbackLogin.Start((code, returnedState) =>
        {
            // A redirect whose state differs from the one sent with this login is dropped without
            // exchanging its code.
            if (returnedState != state) { Debug.LogError("[ServerMng] login state mismatch"); return; }
            ExchangeCode(code, verifier, redirect);
        });
        // A null from Start means the login page is never opened and nothing further happens.
        if (redirect == null) { Debug.LogError("[ServerMng] no loopback listener for the login"); return; }
        API.OpenLoginURL(API.BuildLoginURL(challenge, state) + "&redirect_uri=" + UnityWebRequest.EscapeURL(redirect));
    }

    void ExchangeCode(string code, string verifier, string redirect)
    {
        var parameters = new Dictionary<string, object> { { "code", code }, { "code_verifier", verifier }, { "redirect_uri", redirect } };
        API.DoPriorityApiCall(new APICall("auth.token", parameters, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) { Debug.LogError("[ServerMng] login refused: " + errors.Errors[0]); return; }
            StoreTokens(data);
            PlayerMng.Instance.LoadPlayer(gameObject);
        }, error => Debug.LogError("[ServerMng] login failed: " + error)));
    }

    // The callers waiting on the one refresh in flight.
    bool refreshing;
    Action refreshSucceeded, refreshFailed;

    public void RefreshTokens(Action onSuccess, Action onFailure)
    {
        // With no refresh token, the caller fails at once and nothing is queued.
        if (!HasRefreshToken) { onFailure?.Invoke(); return; }
        // Callbacks are added before the refreshing check, so a caller arriving while a refresh is
        // in flight is answered by that same call.
        refreshSucceeded += onSuccess;
        refreshFailed += onFailure;
        if (refreshing) return;
        refreshing = true;
        var parameters = new Dictionary<string, object> { { "refresh_token", SaveHandler.GetValue<string>(REFRESH_TOKEN_KEY) } };
        API.DoPriorityApiCall(new APICall("auth.refresh", parameters, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) { EndRefresh(false); return; }
            StoreTokens(data);
            EndRefresh(true);
        }, _ => EndRefresh(false)));
    }

    void EndRefresh(bool ok)
    {
        // The delegate is taken and the fields are reset before invoking it, so a callback that
        // calls RefreshTokens again starts a fresh refresh.
        Action done = ok ? refreshSucceeded : refreshFailed;
        refreshing = false;
        refreshSucceeded = refreshFailed = null;
        done?.Invoke();
    }

    public void Logout()
    {
        // With both keys gone, AccessToken reads null and HasRefreshToken reads false, so the next
        // Connect runs Login.
        SaveHandler.DeleteValue(ACCESS_TOKEN_KEY);
        SaveHandler.DeleteValue(REFRESH_TOKEN_KEY);
        SaveHandler.SaveNow();
        if (PlayerMng.Instance != null) PlayerMng.Instance.Unload();
        Debug.LogWarning("[ServerMng] logged out");
    }

    static void StoreTokens(Data data)
    {
        SaveHandler.SetValue(ACCESS_TOKEN_KEY, data.Get<string>("access_token"));
        SaveHandler.SetValue(REFRESH_TOKEN_KEY, data.Get<string>("refresh_token"));
        SaveHandler.SaveNow();
    }

    static string RandomToken(int bytes)
    {
        // 32 bytes give 44 Base64 characters with one '=', which is trimmed to 43; 16 bytes give
        // 24 characters with '==', trimmed to 22.
        return Base64Url(RandomNumberGenerator.GetBytes(bytes));
    }

    static string Base64Url(byte[] bytes)
    {
        // Stripping the padding and swapping '+' and '/' for '-' and '_' leaves text that needs no
        // escaping in a URL query.
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
