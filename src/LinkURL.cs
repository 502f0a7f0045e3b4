/*
 * Opens links in the system browser: any URL, or a page of the game's site by its path.
 */
using UnityEngine;

public static class LinkURL
{
    // The player's browser opens every link in its own window; the flag has nothing to switch.
    public static void OpenURL(string url, bool inApp)
    {
        Application.OpenURL(url);
    }

    public static void OpenSitePage(string path)
    {
        OpenURL(ServerConfig.SITE_URL + path.TrimStart('/'), false);
    }
}
