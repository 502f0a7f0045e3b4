/*
 * Defines the presence payload sent to a Discord service and an inert service. It resolves
 * whichever IDiscordSocial is registered in Services and falls back to the inert one, so callers
 * never get null.
 */
using System;

// Rich Presence payload. Value-equatable so an unchanged presence can be recognised.
public sealed partial class DiscordPresence : IEquatable<DiscordPresence>
{
    public string Details;
    public string State;
    public string LargeImageKey;
    public string LargeImageText;
    public string SmallImageKey;
    public string SmallImageText;
    public long StartTimestamp;
    public string PlayLabel, PlayUrl;
    public string ServerLabel, ServerUrl;
    public string PartyId;
    public int PartySize;
    public int PartyMax;
    public string JoinSecret;

    public bool Equals(DiscordPresence o)
    {
        // Strings compare by value with ==, so two separately built payloads with the same text
        // are equal.
        return o != null
            && Details == o.Details && State == o.State
            && LargeImageKey == o.LargeImageKey && LargeImageText == o.LargeImageText
            && SmallImageKey == o.SmallImageKey && SmallImageText == o.SmallImageText
            && StartTimestamp == o.StartTimestamp
            && PlayLabel == o.PlayLabel && PlayUrl == o.PlayUrl
            && ServerLabel == o.ServerLabel && ServerUrl == o.ServerUrl
            && PartyId == o.PartyId && PartySize == o.PartySize && PartyMax == o.PartyMax
            && JoinSecret == o.JoinSecret;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DiscordPresence);
    }

    public override int GetHashCode()
    {
        // Hashes only Details, State and StartTimestamp; equal payloads share those three, so the
        // hash agrees with Equals. Null strings hash as empty.
        return (Details ?? "").GetHashCode() ^ (State ?? "").GetHashCode() ^ StartTimestamp.GetHashCode();
    }
}

// Inert implementation, used when no IDiscordSocial is registered.
public sealed class NoOpDiscordSocial : IDiscordSocial
{
    public bool Available { get { return false; } }
    public bool Connected { get { return false; } }

    public void SetPresence(DiscordPresence presence)
    {
    }

    public void ClearPresence()
    {
    }

    public void Authorize(Action<DiscordAuthCode> ok, Action<string> fail)
    {
        // Fails synchronously, so the caller's fail callback runs before Authorize returns.
        if (fail != null) fail("unavailable");
    }

    public void UseToken(string accessToken, long expiresAt)
    {
    }

    public event Action TokenExpired
    {
        // Subscriptions are discarded, so handlers are never called or held.
        add { }
        remove { }
    }

    public event Action<string> JoinRequested
    {
        add { }
        remove { }
    }
}

// Entry points for Discord code: the registered service (a no-op when none is registered),
// and the switch, read at call time.
public static class DiscordSocial
{
    static readonly IDiscordSocial noOp = new NoOpDiscordSocial();

    public static IDiscordSocial Instance
    {
        // Looked up on each access, so a service registered later replaces the fallback.
        get { return Services.Find<IDiscordSocial>() ?? noOp; }
    }

    public static bool Enabled
    {
        // Needs a real service reporting Available and a non-null DiscordConfig.Current with
        // Enabled set; the inert service alone always gives false.
        get { return Instance.Available && DiscordConfig.Current != null && DiscordConfig.Current.Enabled; }
    }
}
