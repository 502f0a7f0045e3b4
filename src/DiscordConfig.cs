/*
 * Holds the chat-service presence and sign-in settings. Parse builds a new instance from the
 * "discord" section of a Data object, publishes it as Current, and then raises Changed. Current
 * stays null until the first Parse. Each Parse replaces Current as a whole rather than updating
 * its fields.
 */
using System;
using UnityEngine;

/// <summary>
/// Runtime config for the Discord SDK integration (Rich Presence + auth).
/// The raw blob is read from the "discord" entry of the given config data and
/// parsed into the booleans/ids here.
/// </summary>
public sealed class DiscordConfig
{
    public const string KEY = "discord";

    public Boolean Enabled { get; private set; }

    public Int64 ApplicationId { get; private set; }
    public String PlayURL { get; private set; }
    public String ServerURL { get; private set; }

    public static DiscordConfig Current { get; private set; }

    public static event Action Changed;

    /// <summary>
    /// Always replaces Current; when config is null or lacks the section, the new instance keeps
    /// its defaults: Enabled false, ApplicationId 0 and both URLs null.
    /// </summary>
    public static void Parse(Data config)
    {
        DiscordConfig c = new DiscordConfig();

        if (config != null && !config.IsNull() && config.Exist(KEY) && config.Get(KEY) != null)
        {
            Data d = config.GetData(KEY);
            if (!d.IsNull())
            {
                c.Enabled = d.Exist("enabled") && d.Get<Boolean>("enabled");
                // A missing key gives 0; otherwise Convert.ToInt64 turns whatever Get returns into
                // a long.
                c.ApplicationId = d.Exist("applicationId") ? System.Convert.ToInt64(d.Get("applicationId")) : 0;
                c.PlayURL = d.Get<String>("playURL");
                c.ServerURL = d.Get<String>("serverURL");
                // An id of 0 or less forces Enabled off, so "enabled" set to true with no
                // applicationId key still ends as Enabled false.
                if (c.ApplicationId <= 0)
                    c.Enabled = false;
            }
        }

        // Current is set before Changed fires so that handlers read the new values.
        Current = c;

        Changed?.Invoke();
    }

    // ---------------------------------------------------------------
    // PUBLIC ASSET KEYS - must match the Art Assets of the Discord
    // Application (Rich Presence).
    // ---------------------------------------------------------------
    public const string LARGE_IMAGE_KEY = "logo";
    public const string SMALL_IMAGE_ROOKIE = "level_rookie";
    public const string SMALL_IMAGE_CONFIRMED = "level_confirmed";
    public const string SMALL_IMAGE_VETERAN = "level_veteran";
    public const string SMALL_IMAGE_LEGEND = "level_legend";

    // OAuth redirect URI registered for this application.
    public const string REDIRECT_URI_MOBILE  = "discord-YOUR_DISCORD_APPLICATION_ID:/authorize/callback"; //Mobile platforms
    public const string REDIRECT_URI_DESKTOP = "http://127.0.0.1/callback"; //Windows/Linux/MacOS

    /// <summary>
    /// Chosen from Application.isMobilePlatform on every read.
    /// </summary>
    public static string RedirectUri
    {
        get { return Application.isMobilePlatform ? REDIRECT_URI_MOBILE : REDIRECT_URI_DESKTOP; }
    }
}
