/*
 * The central place for HTTP errors and for request-wide API errors (authentication,
 * maintenance): they are logged, and an API error is shown to the player in the popup.
 */
using UnityEngine;

public static class ErrorsHandler
{
    public static void HandleHTTPError(long responseCode)
    {
        Debug.LogWarning("[API] HTTP error " + responseCode);
    }

    public static void HandleAPIErrors(Error error)
    {
        Debug.LogWarning("[API] request error " + error);
        if (Popups.Instance != null) Popups.Instance.Show(T._("Error"), T._(error.ErrorCode ?? "Unknown error"), false);
    }
}
