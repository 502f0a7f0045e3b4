/*
 * Wraps the chat-service link, token and invite endpoints. Each method sends one call and maps the
 * reply's data section into a small result object. Failed sends the first server error to fail,
 * and a transport failure calls fail with null, so fail handlers must accept a null Error. Link
 * goes through TwoFactorGrace.Call; the others go through API.DoSingleApiCall.
 */
using System;
using System.Collections.Generic;

// Discord login link and the rich presence social invite.
public sealed class DiscordToken
{
	public string AccessToken;
	public long ExpiresAt;
	public bool Rewarded; // first-ever link only
}

public sealed class DiscordInvite
{
	public string Secret;
	public string PartyId;
	public long ExpiresAt;
	public string JoinURL;
}

public sealed class DiscordInviteHost
{
	public int HostId;
	public string HostName;
	public long RoomId;
}

public static class DiscordApi
{
	public static void Link(DiscordAuthCode auth, Action<DiscordToken> ok, Action<Error> fail)
	{
		TwoFactorGrace.Call("discord.link", new Dictionary<string, object>
		{
			{ "code", auth.Code },
			{ "codeVerifier", auth.CodeVerifier },
			{ "redirectUri", auth.RedirectUri }
		}, (data, errors) =>
		{
			if (Failed(errors, fail)) return;
			DiscordToken token = ReadToken(data);
			// A missing "rewarded" key counts as false.
			token.Rewarded = data.Exist("rewarded") && data.Get<bool>("rewarded");
			ok?.Invoke(token);
		}, _ => fail?.Invoke(null));
	}

	public static void Token(Action<DiscordToken> ok, Action<Error> fail)
	{
		API.DoSingleApiCall(new APICall("discord.token", null, (data, errors) =>
		{
			if (Failed(errors, fail)) return;
			ok?.Invoke(ReadToken(data));
		}, _ => fail?.Invoke(null)));
	}

	public static void InviteCreate(Action<DiscordInvite> ok, Action<Error> fail)
	{
		API.DoSingleApiCall(new APICall("discord.inviteCreate", null, (data, errors) =>
		{
			if (Failed(errors, fail)) return;
			ok?.Invoke(new DiscordInvite
			{
				Secret = data.Get<string>("secret"),
				PartyId = data.Get<string>("partyId"),
				ExpiresAt = data.Get<long>("expiresAt"),
				JoinURL = data.Get<string>("joinURL")
			});
		}, _ => fail?.Invoke(null)));
	}

	public static void InviteJoin(string secret, Action<DiscordInviteHost> ok, Action<Error> fail)
	{
		API.DoSingleApiCall(new APICall("discord.inviteJoin", new Dictionary<string, object> { { "secret", secret } },
			(data, errors) =>
			{
				if (Failed(errors, fail)) return;
				ok?.Invoke(new DiscordInviteHost
				{
					HostId = data.Get<int>("hostId"),
					HostName = data.Get<string>("hostName"),
					RoomId = data.Get<long>("roomId")
				});
			}, _ => fail?.Invoke(null)));
	}

	private static DiscordToken ReadToken(Data data)
	{
		return new DiscordToken
		{
			AccessToken = data.Get<string>("accessToken"),
			ExpiresAt = data.Get<long>("expiresAt")
		};
	}

	/// <summary>
	/// Returns false when errors is null or empty, letting the success path continue; otherwise it
	/// reports the first error and returns true.
	/// </summary>
	private static bool Failed(ErrorsData errors, Action<Error> fail)
	{
		if (errors == null || !errors.HasErrors()) return false;
		fail?.Invoke(errors.GetErrors()[0]);
		return true;
	}
}
