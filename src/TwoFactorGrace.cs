/*
 * Wraps a server call so that an answer carrying error ID 6 opens the boot view's 2FA popup
 * instead of going straight to the caller; only an entered code triggers another call.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Grace period for 2FA : a call that answers "2FA required" (code 6) opens
/// the 2FA popup. A code entered there retries the call once with it; the
/// popup's other two choices hand the original answer back to the caller.
/// </summary>
public static class TwoFactorGrace
{
	/// <summary>
	/// API call method with the grace retry described above.
	/// </summary>
	public static void Call(string callName, Dictionary<string, object> baseParams, Action<Data, ErrorsData> onResult, Action<string> onFail = null)
	{
		Attempt(callName, baseParams, null, onResult, onFail);
	}

	private static void Attempt(string callName, Dictionary<string, object> baseParams, string code, Action<Data, ErrorsData> onResult, Action<string> onFail)
	{
		// The parameters are copied on every attempt, so the code is never written into the
		// caller's dictionary and the retry starts from the original set.
		Dictionary<string, object> parameters = baseParams == null
			? new Dictionary<string, object>()
			: new Dictionary<string, object>(baseParams);
		if (!string.IsNullOrEmpty(code)) parameters["2FACode"] = code;
		API.DoSingleApiCall(new APICall(callName, parameters, (Data data, ErrorsData errors) =>
		{
			// Only the first attempt, sent without a code, can open the popup; a retry answered
			// with error 6 goes straight to onResult, so there is at most one retry.
			bool twoFaRequired = string.IsNullOrEmpty(code)
				&& errors != null
				&& errors.HasErrors()
				&& errors.GetErrors().Exists((Error e) => e.ID == 6);
			if (twoFaRequired)
			{
				Views.Boot.Show2FA((string c) => Attempt(callName, baseParams, c, onResult, onFail),
					() => onResult?.Invoke(data, errors), () => onResult?.Invoke(data, errors), true);
				return;
			}
			onResult?.Invoke(data, errors);
		}, onFail));
	}
}
