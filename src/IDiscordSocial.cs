/*
 * The chat app's SDK as the game uses it: availability, rich presence, authorization, the
 * account token, and join requests carrying an invite secret.
 */
using System;

public interface IDiscordSocial
{
    bool Available { get; }
    bool Connected { get; }
    void SetPresence(DiscordPresence presence);
    void ClearPresence();
    void Authorize(Action<DiscordAuthCode> ok, Action<string> fail);
    void UseToken(string accessToken, long expiresAt);
    event Action TokenExpired;
    event Action<string> JoinRequested;
}
