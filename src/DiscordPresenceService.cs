/*
 * Creates a single persistent object automatically when the game loads. It rebuilds a presence
 * snapshot every two seconds, or on the next frame after a screen mounts, from the player, the
 * current scene, the battle and the home section. The snapshot is checked with Equals against the
 * last one sent before being pushed. A saved player setting can switch presence off, and switching
 * it off clears any presence already pushed. Only the home Play section offers a join button,
 * backed by the current invite.
 */
using UnityEngine;

// Keeps the Discord rich presence in step with where the player is and who they are.

public sealed class DiscordPresenceService : MonoBehaviour
{
	const string PREF_KEY = "DISCORD_PRESENCE";
	const float TICK_SECONDS = 2;

	static DiscordPresenceService instance;
	/// <summary>
	/// Static and set when the class is first used, so every snapshot carries the same start time
	/// and the elapsed timer shown does not reset between screens.
	/// </summary>
	static readonly long sessionStart = AcuteUtils.Timestamp;

	public static System.Func<string> HomeSection;
	public static bool Enabled
	{
		// Defaults to on when the player has never saved a choice.
		get { return !SaveHandler.HasValue(PREF_KEY) || SaveHandler.GetValue<bool>(PREF_KEY, null); }
		set
		{
			SaveHandler.SetValue(PREF_KEY, value);
			if (instance != null) instance.Refresh();
		}
	}

	// Whether the presence setting is shown to the player.
	public static bool SettingVisible
	{
		get { return DiscordSocial.Enabled; }
	}

	[RuntimeInitializeOnLoadMethod]
	static void Boot()
	{
		if (instance != null) return;
		var go = new GameObject("DiscordPresence");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<DiscordPresenceService>();
	}

	////////////////////// MAIN //////////////////////
	public static void OnScreenMounted(string screenId)
	{
		// Zero puts the next Update past its deadline, so the presence refreshes on the following
		// frame.
		if (instance != null) instance.nextTick = 0;
	}

	float nextTick;
	DiscordPresence pushed;

	void Update()
	{
		// Unscaled time keeps ticking through pause: a refresh at 12.0 s schedules the next one at
		// 14.0 s.
		if (Time.unscaledTime < nextTick) return;
		nextTick = Time.unscaledTime + TICK_SECONDS;
		Refresh();
	}

	void Refresh()
	{
		// A pending join is consumed on every tick, before the availability and opt-out checks.
		DiscordMng.TryConsumePendingJoin();

		var discord = DiscordSocial.Instance;
		if (!discord.Available) return;

		var me = PlayerMng.Instance != null ? PlayerMng.Instance.Player : null;
		if (!DiscordSocial.Enabled || !Enabled || me == null)
		{
			// Clear only if we ever pushed one.
			if (pushed != null) { discord.ClearPresence(); pushed = null; }
			return;
		}

		var presence = Build(me, discord.Connected);
		if (presence.Equals(pushed)) return;

		pushed = presence;
		discord.SetPresence(presence);
	}

	static DiscordPresence Build(Player me, bool connected)
	{
		var recruitment = DiscordConfig.Current;
		var presence = new DiscordPresence();
		presence.LargeImageKey = "logo";
		presence.LargeImageText = "Urban Rivals";
		presence.SmallImageKey = LevelImageKey(me.LevelNumber);
		presence.SmallImageText = T._("Level {0}", me.LevelNumber);
		presence.StartTimestamp = sessionStart;

		if (!string.IsNullOrEmpty(recruitment.PlayURL))
		{
			presence.PlayLabel = T._("Play");
			presence.PlayUrl = PlayUrl(recruitment.PlayURL, me.ID);
		}
		if (!string.IsNullOrEmpty(recruitment.ServerURL))
		{
			presence.ServerLabel = T._("Join the Discord");
			presence.ServerUrl = recruitment.ServerURL;
		}

		var scene = ScenesMng.Instance != null ? ScenesMng.Instance.CurrentScene : null;
		var battle = BattleMng.Instance != null ? BattleMng.Instance.CurrentBattle : null;
		if (scene == "Fight" && battle != null && BattleMng.Instance.IsInActiveBattle())
		{
			presence.Details = T._("In a fight: {0}", FightModeName(battle));
			// Round 0 is shown as round 1.
			presence.State = T._("Round {0} of {1}", Mathf.Max(1, battle.Round), BattleMng.Instance.MaxRound());
			presence.PartySize = 2;
			presence.PartyMax = 2;
			DiscordMng.DropInvite(); // not in a lobby
			return presence;
		}

		if (scene == "Rift")
		{
			presence.Details = T._("Exploring The Rift");
			return presence;
		}

		// With no HomeSection provider the section is null, and SectionText falls back to its
		// default line.
		var section = HomeSection != null ? HomeSection() : null;
		presence.Details = SectionText(section);

		// The join token names our current lobby; only the Play section carries one.
		if (connected && section == "PlayView")
		{
			var invite = DiscordMng.CurrentInvite;
			if (invite == null) DiscordMng.EnsureInvite(null); // mint ahead so a second tick carries it
			else
			{
				presence.PartyId = invite.PartyId;
				presence.PartySize = 1;
				presence.PartyMax = 2;
				presence.JoinSecret = invite.Secret;
			}
		}
		return presence;
	}

	// During an invasion, Free Fight is shown as Breaking Point.
	static string FightModeName(Battle battle)
	{
		int mode = battle.BattleRuleID;
		var bp = BreakingPointMng.Current;
		if (mode == ModesConfig.FREE_FIGHT && bp != null && bp.State == "invasion")
			return T._("Breaking Point");
		return ModesConfig.GetModeName(mode);
	}

	static string SectionText(string section)
	{
		switch (section)
		{
			case "PlayView":         return T._("Looking for a fight");
			case "MarketView":        return T._("At the market");
			case "ShopView":            return T._("Opening packs");
			case "CollectionView": return T._("Building a deck");
			case "CommunityView":      return T._("In the community hub");
			case "MissionsView":  return T._("Doing missions");
			case "RiftView":           return T._("Exploring The Rift");
			default:                 return T._("In Clint City");
		}
	}

	static string LevelImageKey(int level)
	{
		// Level 19 is rookie, 20 confirmed, 99 veteran and 100 legend.
		if (level < 20) return "level_rookie";
		if (level < 50) return "level_confirmed";
		if (level < 100) return "level_veteran";
		return "level_legend";
	}

	// Attribution on the recruitment link, not a display name or email address.
	static string PlayUrl(string baseUrl, int playerId)
	{
		// A base without a query gets "?ref=42&source=discord" for player 42. A base that already
		// has a query gets "&ref=42&source=discord".
		string separator = baseUrl.Contains("?") ? "&" : "?";
		return baseUrl + separator + "ref=" + playerId + "&source=discord";
	}
}
