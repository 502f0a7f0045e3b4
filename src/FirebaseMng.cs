/*
 * Keeps the analytics logging entry points callable while doing nothing: both LogEvent overloads
 * ignore their arguments. The constructor exposes the latest instance through the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class FirebaseMng : MonoBehaviour
{
    public static FirebaseMng Instance;

    public FirebaseMng()
    {
        Instance = this;
    }

    // No-op stub, in case it's ever called
    public void LogEvent(string eventName, string parameterName, object parameterValue)
    {
        // Firebase no-op stub — kept so callers don't break.
    }

    // No-op stub for legacy call sites still passing a Dictionary.
    public void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        // Firebase no-op stub — kept so callers don't break.
    }
}
