/*
 * An OAuth2 authorization code from the chat app, with its PKCE verifier and the redirect URI
 * used, as DiscordApi.Link sends them to the server.
 */
public class DiscordAuthCode
{
    public string Code;
    public string CodeVerifier;
    public string RedirectUri;
}
