/*
 * Stand-in for the chat app's desktop client and its SDK, behind the game's IDiscordSocial: it is
 * available and connected, records the rich presence it is given, hands out an authorization code
 * with a PKCE verifier, keeps the account token, and raises JoinRequested when a friend's join is
 * played through RequestJoin.
 */
using System;
using System.Security.Cryptography;

namespace DiscordClient
{
    public sealed class ChatClient : IDiscordSocial
    {
        public bool Available { get { return true; } }
        public bool Connected { get { return true; } }

        public DiscordPresence Presence { get; private set; }
        public int PresenceUpdates { get; private set; }
        public string AccessToken { get; private set; }

        public event Action TokenExpired;
        public event Action<string> JoinRequested;

        public void SetPresence(DiscordPresence presence)
        {
            Presence = presence;
            PresenceUpdates++;
        }

        public void ClearPresence()
        {
            Presence = null;
        }

        public void Authorize(Action<DiscordAuthCode> ok, Action<string> fail)
        {
            ok?.Invoke(new DiscordAuthCode
            {
                Code = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
                CodeVerifier = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
                RedirectUri = DiscordConfig.RedirectUri,
            });
        }

        public void UseToken(string accessToken, long expiresAt)
        {
            AccessToken = accessToken;
        }

        // A friend clicked "Join" on the player's presence.
        public void RequestJoin(string secret)
        {
            JoinRequested?.Invoke(secret);
        }
    }
}
