/*
 * Where the client finds its servers. Every URL hangs off one base URL taken from the
 * UR_SERVER_URL setting (an environment variable), so a run points the client at the server it
 * is given; Use switches them all at run time. UR_DEV_BUILD=1 selects the development backend,
 * whose category and mode IDs differ.
 */
using System;
using UnityEngine;

public static class ServerConfig
{
    public static string SERVER_URL;
    public static string API_URL;
    public static string CLASSIC_API_URL;
    public static string WEBLOGIN_URL;
    public static string SITE_URL;
    public static string PLATFORM = Application.isMobilePlatform ? "mobile" : "desktop";

    static readonly bool devBuild = Environment.GetEnvironmentVariable("UR_DEV_BUILD") == "1";

    static ServerConfig()
    {
        Use(Environment.GetEnvironmentVariable("UR_SERVER_URL") ?? "http://localhost:5080/");
    }

    public static void Use(string serverUrl)
    {
        SERVER_URL = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
        API_URL = SERVER_URL + "api/";
        CLASSIC_API_URL = SERVER_URL + "classic/";
        WEBLOGIN_URL = SERVER_URL + "weblogin";
        SITE_URL = SERVER_URL + "site/";
    }

    public static bool IsDevBuild()
    {
        return devBuild;
    }
}
