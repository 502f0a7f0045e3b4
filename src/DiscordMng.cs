/*
 * The chat app's party side: keeps the invite minted for the player's lobby (EnsureInvite, dropped
 * with DropInvite), and keeps a join secret the chat app hands over until TryConsumePendingJoin
 * resolves it on the server.
 */
using System;
using UnityEngine;

public static class DiscordMng
{
    /// <summary>
    /// The social instance whose JoinRequested event is subscribed, so that a changed
    /// DiscordSocial.Instance is unsubscribed from the old one and subscribed once to the new one.
    /// </summary>
    static IDiscordSocial listened;
    static string pendingSecret;
    static bool joining;
    static bool minting;

    public static DiscordInvite CurrentInvite { get; private set; }

    public static void EnsureInvite(Action<DiscordInvite> done)
    {
        // An invite is reused while its ExpiresAt, in Unix seconds, is later than now.
        if (CurrentInvite != null && CurrentInvite.ExpiresAt > AcuteUtils.Timestamp) { done?.Invoke(CurrentInvite); return; }
        // While an invite is being minted, a second caller returns at once and its done callback
        // is never invoked.
        if (minting) return;
        minting = true;
        DiscordApi.InviteCreate(invite =>
        {
            minting = false;
            CurrentInvite = invite;
            done?.Invoke(invite);
        }, error =>
        {
            minting = false;
            Debug.LogWarning("[DiscordMng] no invite: " + error);
            done?.Invoke(null);
        });
    }

    public static void DropInvite()
    {
        CurrentInvite = null;
    }

    public static void TryConsumePendingJoin()
    {
        IDiscordSocial social = DiscordSocial.Instance;
        if (social != listened)
        {
            if (listened != null) listened.JoinRequested -= OnJoinRequested;
            social.JoinRequested += OnJoinRequested;
            listened = social;
        }
        // The secret waits until the player is connected and no join is in flight.
        if (pendingSecret == null || joining || PlayerMng.Instance == null || !PlayerMng.Instance.IsConnected) return;
        joining = true;
        DiscordApi.InviteJoin(pendingSecret, host =>
        {
            joining = false;
            // Cleared on success and on failure alike, so each secret is tried once.
            pendingSecret = null;
            Debug.Log("[DiscordMng] joining " + host.HostName + " in room " + host.RoomId);
        }, error =>
        {
            joining = false;
            pendingSecret = null;
            Debug.LogWarning("[DiscordMng] cannot join: " + error);
        });
    }

    static void OnJoinRequested(string secret)
    {
        // A later request replaces an earlier unconsumed one; nothing is joined until
        // TryConsumePendingJoin runs again.
        pendingSecret = secret;
    }
}
