/*
 * Queues batches of server calls, runs at most four at a time, and posts each batch as a single
 * JSON-encoded form field, then hands each call its own section of the reply. DoApiRequest and
 * DoSingleApiCall add to an ID-ordered queue that is served oldest first. DoPriorityApiCall adds
 * to a list that is always drained before that queue. Every enqueue and every finished request
 * calls ProcessNextApiRequest, which starts UrbanApiCalling coroutines while free slots remain.
 * The static activeRequests counter is the shared state: it is raised before a coroutine starts
 * and lowered in that coroutine's finally block. A 401 on a non-auth batch triggers one token
 * refresh and a requeue; other failures reach the failed callbacks and may show a single
 * connection popup.
 */
using UnityEngine;
using UnityEngine.Networking;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using MiniJSON;

public class API
{
	/// <summary>
	/// Keys come from nextAPIRequestID in ascending order, so First() on this sorted dictionary is
	/// always the oldest waiting request; the key is the ID that callers pass to CancelAPIRequest.
	/// </summary>
	static SortedDictionary<long, APIRequest> apiRequestsQueue = new SortedDictionary<long, APIRequest>();

	// PriorityQueue
	readonly static List<APIRequest> priorityQueue = new List<APIRequest>();
	/// <summary>
	/// Number of UrbanApiCalling coroutines holding a slot; every increment is paired with a
	/// decrement in that coroutine's finally block.
	/// </summary>
	static int activeRequests = 0;
	const int              MAX_CONCURRENT_REQUESTS = 4;
	/// <summary>
	/// Limits only the normal queue; the priority list has no cap.
	/// </summary>
	const int MAX_QUEUED_REQUESTS = 256;
		
	/// <summary>
	/// Starts at 1, so the -1 returned for a dropped request never matches a real ID.
	/// </summary>
	static long nextAPIRequestID = 1;

	static string clientHeader;
	static string ClientHeader
	{
	    get
	    {
	        // Built once and cached, since the platform and game version cannot change while the
	        // process runs.
	        if (clientHeader == null)
	        {
	            string platform;
	            switch (Application.platform)
	            {
	                case RuntimePlatform.LinuxPlayer:
	                case RuntimePlatform.LinuxEditor:
	                    platform = "linux";
	                    break;
	                case RuntimePlatform.OSXPlayer:
	                case RuntimePlatform.OSXEditor:
	                    platform = "macos";
	                    break;
	                case RuntimePlatform.Android:
	                    platform = "android";
	                    break;
	                case RuntimePlatform.IPhonePlayer:
	                    platform = "ios";
	                    break;
	                case RuntimePlatform.WebGLPlayer:
	                    platform = "webgl";
	                    break;
	                // Every platform not listed, including the Windows player and editor, is
	                // reported as windows.
	                default:
	                    platform = "windows";
	                    break;
	            }
	            // For example, an Android build sends "android/" followed by GAME_VERSION.
	            clientHeader = platform + "/" + GameConfig.GAME_VERSION;
	        }
	        return clientHeader;
	    }
	}

	/// <summary>
	/// Returns true and logs the names of the dropped calls once the normal queue already holds 256
	/// requests; the caller then enqueues nothing.
	/// </summary>
	static bool IsQueueOverflowing(APIRequest request)
	{
		if (apiRequestsQueue.Count < MAX_QUEUED_REQUESTS) return false;
		string apis = string.Join(",", request.ApiCalls.Select(c => c.ApiURLRaw));
		UnityEngine.Debug.LogError("[API] " + apiRequestsQueue.Count + " requests already queued, dropping " + apis
			+ " - a caller is enqueueing in a loop.");
		return true;
	}

	public static long DoApiRequest(APIRequest request)
	{
		// -1 means the request was dropped and will never run or call back.
		if (IsQueueOverflowing(request)) return -1;
		apiRequestsQueue.Add(nextAPIRequestID, request);
		long id = nextAPIRequestID;
		nextAPIRequestID++;

		ProcessNextApiRequest();
		return id;
	}

	/// <summary>
	/// Same as DoApiRequest, but wraps one call in a new APIRequest that has no completion
	/// callback.
	/// </summary>
	public static long DoSingleApiCall(APICall apiCall)
	{
		var request = new APIRequest().AddAPICall(apiCall);
		if (IsQueueOverflowing(request)) return -1;
		apiRequestsQueue.Add(nextAPIRequestID, request);
		long id = nextAPIRequestID;
		nextAPIRequestID++;

		ProcessNextApiRequest();
		return id;
	}


	/// <summary>
	/// Does an urgent server call: the request will be added to a priority queue
	/// and will be processed by the next available request slot, as soon as possible.
	/// Priority calls are added to a queue of their own, so that they will be processed
	/// before all other non-priority request do.
	/// The request will skip the queue, and will be started as soon as a request slot frees or is free.
	/// </summary>
	/// <param name="apiCall">Urban apiCall.</param>
	public static void DoPriorityApiCall(APICall apiCall)
	{
		// Priority calls get no ID and no overflow check, so CancelAPIRequest cannot reach them.
		priorityQueue.Add(new APIRequest().AddAPICall(apiCall));

		ProcessNextApiRequest();
	}

	/// <summary>
	/// Removes a request only while it still waits in the normal queue; a request already started
	/// keeps running and still fires its callbacks. An unknown ID is ignored.
	/// </summary>
	public static void CancelAPIRequest(long apiRequestID)
	{
		if (apiRequestsQueue.ContainsKey(apiRequestID))
		{
			apiRequestsQueue.Remove(apiRequestID);
		}
	}

	public static void ProcessNextApiRequest()
	{
		// Fills every free slot in one pass; for example, with 1 active and 5 queued, three start
		// and two stay queued.
		while (activeRequests < MAX_CONCURRENT_REQUESTS)
		{
			if (priorityQueue.Count <= 0 && apiRequestsQueue.Count <= 0)
			{
				break;
			}

			APIRequest nextRequest;
			long queuedID = 0;
			if (priorityQueue.Count > 0)
			{
				// It takes the next Priority request and deletes it from the list to avoid a double processing
				nextRequest = priorityQueue[0];
				priorityQueue.RemoveAt(0);
			}
			else
			{
				queuedID = apiRequestsQueue.First().Key;
				nextRequest = apiRequestsQueue[queuedID];
				apiRequestsQueue.Remove(queuedID);
			}

			// Counted before the start because the coroutine's finally block lowers the counter
			// when it ends.
			activeRequests++;

			// If the coroutine cannot be started, the slot is handed back, the request goes back to
			// the head of its queue, and the loop stops instead of repeating the same failure.
			if (!Coroutines.FreeStart(UrbanApiCalling(nextRequest)))
			{
				activeRequests--;
				if (queuedID == 0) priorityQueue.Insert(0, nextRequest); else apiRequestsQueue[queuedID] = nextRequest;
				break;
			}
		}
	}

	/// <summary>
	/// Runs on a worker thread via Task.Run. It accepts either a JSON object or a form-style body,
	/// where "a=1&amp;b" gives {a:"1", b:""}; JSON that is not an object falls through to an empty
	/// dictionary.
	/// </summary>
	static Dictionary<string, object> ParseResponse(byte[] data)
	{
		string text = Encoding.UTF8.GetString(data);
		Views.Shell.ScanCjk(text);
		Dictionary<string, object> result;
		if (Json.IsJson(text))
		{
			result = Json.Deserialize(text) as Dictionary<string, object>;
		}
		else
		{
			result = new Dictionary<string, object>();
			foreach (string p in text.Split(new char[] { '&' }))
			{
				string[] pair = p.Split(new char[] { '=' });
				result[pair[0]] = pair.Length > 1 ? pair[1] : "";
			}
		}
		return result ?? new Dictionary<string, object>();
	}

	/// <summary>
	/// connectionErrorPopupShown keeps a burst of failing requests to one popup until it closes.
	/// When Popups.Instance is null the flag stays false, so a later failure can try again.
	/// </summary>
	static void ShowConnectionErrorPopup()
	{
		if (connectionErrorPopupShown) return;
		if (Popups.Instance == null) return;
		connectionErrorPopupShown = true;
		Telemetry.ScreenView("connection_lost");
		Popups.Instance.Closed += ReleaseConnectionErrorPopup;
		Popups.Instance.Show(T._("Error"), T._("Connection error, please check your internet connection and try again"), false);
	}

	/// <summary>
	/// Unsubscribes itself so Closed handlers do not pile up over repeated popups.
	/// </summary>
	static void ReleaseConnectionErrorPopup()
	{
		connectionErrorPopupShown = false;
		if (Popups.Instance != null) Popups.Instance.Closed -= ReleaseConnectionErrorPopup;
	}

	/// <summary>
	/// When true, each request is timed with a Stopwatch.
	/// </summary>
	public static bool LogTimings = false;
	static bool connectionErrorPopupShown;

	/// <summary>
	/// Handles one batch from send to callbacks. Every exit path, including each yield break,
	/// passes through the finally block, which frees the slot and starts the next waiting request.
	/// </summary>
	public static IEnumerator UrbanApiCalling(APIRequest apiRequest)
	{
		Stopwatch sw = LogTimings ? Stopwatch.StartNew() : null;
		try
		{
			// Each call becomes {"call": name, "params": dict}; for example, a lone token call
			// serializes as [{"call":"discord.token","params":{}}].
			List<object> listOfRequests = new List<object>();
			foreach (APICall call in apiRequest.ApiCalls)
			{
				Dictionary<string, object> callRequest = new Dictionary<string, object>();
				callRequest.Add("call", call.ApiURLRaw);
				callRequest.Add("params", call.Parameters);
				listOfRequests.Add(callRequest);
			}

			// Auth calls (login/register/...) run with no stored tokens; attaching a Bearer
			// would hit the backend's token strategy despite the auth guard.
			bool isAuthBatch = apiRequest.ApiCalls.Exists(c => c.ApiURLRaw != null && c.ApiURLRaw.StartsWith("auth."));

			WWWForm form = new WWWForm();
			form.AddField("requests", Json.Serialize(listOfRequests));

			// The using block disposes the web request on every exit, including the early yield
			// breaks.
			using (UnityWebRequest www = UnityWebRequest.Post(ServerConfig.API_URL, form))
			{
				www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
				if (!isAuthBatch && !string.IsNullOrEmpty(ServerMng.Instance.AccessToken))
				{
					www.SetRequestHeader("Authorization", "Bearer " + ServerMng.Instance.AccessToken);
				}
				www.SetRequestHeader("Accept-Language", TranslationMng.Instance.GetCurrentLocaleHeader());
				www.SetRequestHeader("X-UR-Client", ClientHeader);
				// Timeout is in seconds.
				www.timeout = 20;
				// Call the server
				yield return www.SendWebRequest();

				if (sw != null)
				{
					var ms = sw.ElapsedMilliseconds;
				}

				// Refresh applies only to non-auth batches, needs a stored refresh token, and
				// happens at most once per batch because of the RefreshRetried latch.
				if (!isAuthBatch && www.responseCode == 401 && ServerMng.Instance.HasRefreshToken && !apiRequest.RefreshRetried)
				{
					apiRequest.RefreshRetried = true;
					bool refreshDone = false;
					bool refreshOk = false;
					// Releases this slot while waiting so other queued work can run. The slot is
					// retaken after the wait so that the finally block's decrement stays balanced.
					activeRequests--;
					ProcessNextApiRequest();
					ServerMng.Instance.RefreshTokens(
						() => { refreshOk = true; refreshDone = true; },
						() => { refreshOk = false; refreshDone = true; });
					// Real time is used so the 20-second limit ignores Time.timeScale.
					float refreshDeadline = Time.realtimeSinceStartup + 20f;
					while (!refreshDone && Time.realtimeSinceStartup < refreshDeadline) yield return null;
					activeRequests++;
					// On success the same batch is queued again under a new, highest ID, so it
					// runs behind everything already waiting. If the refresh finished but failed,
					// the player is logged out. If it timed out, each call gets "refresh
					// timeout#401".
					if (refreshOk) { apiRequestsQueue[nextAPIRequestID++] = apiRequest; ProcessNextApiRequest(); }
					else if (!refreshDone)
					{
						// Transient refresh stall: surface the failure - callers can retry.
						foreach (APICall call in apiRequest.ApiCalls)
						{
							try { call.FailedCallback?.Invoke("refresh timeout#401"); }
							catch (Exception e) { UnityEngine.Debug.LogError("Failed to execute failed callback of " + call.ApiURLRaw + "\n" + e); }
						}
					}
					else ServerMng.Instance.Logout();
					// Leaving here skips CompletedCallback for this run; the finally block still
					// runs.
					yield break;
				}
				else if (www.result != UnityWebRequest.Result.Success)
				{
					// A 401 that reaches here (an auth batch, no refresh token, or a refresh
					// already tried) shows no popup. Failed callbacks receive the error text, "#",
					// then the status code, such as a text ending in "#503". An HTTP error status
					// also goes to ErrorsHandler, as in the branch below.
					if (www.responseCode != 401) ShowConnectionErrorPopup();
					if (www.result == UnityWebRequest.Result.ProtocolError) ErrorsHandler.HandleHTTPError(www.responseCode);

					foreach (APICall call in apiRequest.ApiCalls)
					{
						if (call.FailedCallback != null)
						{
							try { call.FailedCallback.Invoke(www.error + "#" + www.responseCode); }
							catch (Exception e) { UnityEngine.Debug.LogError("Failed to execute failed callback of " + call.ApiURLRaw + "\n" + e); }
						}
					}

				}
				else if (www.error != null && !www.error.Equals(""))
				{
					// Reached when the transfer succeeded but error text is still set; this branch
					// calls CompletedCallback itself and returns, so it is not called twice.
					foreach (APICall call in apiRequest.ApiCalls)
					{
						if (call.FailedCallback != null)
						{
							try { call.FailedCallback.Invoke(www.error + "#" + www.responseCode); }
							catch (Exception e) { UnityEngine.Debug.LogError("Failed to execute failed callback of " + call.ApiURLRaw + "\n" + e); }
						}
					}

					// As HTTP errors aren't normal ways to communicate with our API,
					// they should be handled in a centralized place rather than in each call,
					// here we check if there was any HTTP errors to be handled by the ErrorsHandler class.
					ErrorsHandler.HandleHTTPError(www.responseCode);

					// Backward compatibility
					if (apiRequest.CompletedCallback != null) apiRequest.CompletedCallback.Invoke();
					yield break;
				}else
				{
					// Json.Deserialize of a multi-MB body (full catalog snapshot) runs off
					// the main thread; the frame still pumps while the task completes.
					byte[] payload = www.downloadHandler.data;
					// The payload is read on the main thread before the task starts. A parse
					// exception resurfaces when .Result is read, and the finally block still frees
					// the slot.
					var parseTask = System.Threading.Tasks.Task.Run(() => ParseResponse(payload));
					while (!parseTask.IsCompleted) yield return null;
					Dictionary<string, object> response = parseTask.Result;
					Views.Shell.ApplyCjkIfWanted();

					// Any global API errors that are not related to a certain call
					// should be handled right here, for any global errors like authentication
					// or maintenance, we should not insert an if statement in each single call
					// handler because it's redundant, and a centeralized place to handle these kind
					// of request critical errors is useful.
					if (response.ContainsKey("error"))
						ErrorsHandler.HandleAPIErrors(new Error(new Data(response["error"])));

					// Each call reads the response entry named after its ApiURLRaw if one exists,
					// otherwise the whole response. For example, {"discord.token":{"data":{...}}}
					// gives that call the inner object, and an entry that is not an object becomes
					// an empty dictionary.
					foreach (var call in apiRequest.ApiCalls)
					{
						var jsonResponse = new Dictionary<string, object>();
						if (response.ContainsKey(call.ApiURLRaw))
						{
							jsonResponse = response[call.ApiURLRaw] as Dictionary<string, object>;
						}
						else
						{
							jsonResponse = response;
						}

						if (jsonResponse == null)
						{
							jsonResponse = new Dictionary<string, object>();
						}

						if (call.SuccessCallback != null)
						{
							// Convert to Data and ErrorsData objects first
							Data data = null;
							ErrorsData errors = null;


							if (jsonResponse.ContainsKey("data"))
							{
								// The "as" cast yields null when "data" is not a JSON object.
								data = new Data(jsonResponse["data"] as Dictionary<string, object>);
							}
							else
							{
								// It avoids calling the callback with a null data object which may
								// cause some NullReferenceException errors and accidental hanging on
								// some API calls where the developer forgets to return a value in the
								// data section of the response
								// This is mainly a precaution to be oriented to calls which doesn't return a
								// data section, like a call that edits something but only returns errors.
								data = new Data(new Dictionary<string, object>());
							}

							// errors stays null when the key is absent, so success callbacks must
							// accept a null ErrorsData.
							if (jsonResponse.ContainsKey("errors"))
							{
								errors = new ErrorsData(jsonResponse["errors"] as List<object>);
								// Telemetry records only the first error of the list.
								if (errors.HasErrors())
									Telemetry.ScreenView("error_shown", "call=" + call.ApiURLRaw + ";code=" + errors.Errors[0].ErrorCode + ";id=" + errors.Errors[0].ID);
							}

							// A throwing callback is logged and does not stop the remaining calls
							// in the batch.
							try
							{
								call.SuccessCallback.Invoke(data, errors);
							}
							catch (Exception e)
							{
								UnityEngine.Debug.LogError("Failed to execute callback of " + call.ApiURLRaw + "\n" + e);
							}
						}
					}
				}
			}

			// Reached after the success branch and after the transport-failure branch.
			if (apiRequest.CompletedCallback != null) apiRequest.CompletedCallback.Invoke();
		}
		finally
		{
			if (sw != null) sw.Stop();
			activeRequests--;
			ProcessNextApiRequest();
		}
	}

	/// <summary>
	/// Fire-and-forget GET outside the request queue and slot cap. The callback receives null when
	/// the body is not a JSON object, and it is never called when the request errors.
	/// </summary>
	public static void QueryWebPage(string url, Action<Dictionary<string, object>> onWebPageQueried)
	{
		Coroutines.FreeStart(QueryingWebPage(url, onWebPageQueried));
	}

	static IEnumerator QueryingWebPage(string url, Action<Dictionary<string, object>> onWebPageQueried)
	{
		using (UnityWebRequest request = UnityWebRequest.Get(url))
		{
			yield return request.SendWebRequest();

			if (String.IsNullOrEmpty(request.error))
			{
				if (onWebPageQueried != null) onWebPageQueried(Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>);
			}
		}
	}

	// Builds the browser-login URL carrying the PKCE challenge and the flow
	// nonce. The web client reads both from the query string / location.hash,
	// runs the 2FA step, then POSTs the code to auth.weblogin.
	public static string BuildLoginURL(string codeChallenge, string state)
	{
		// Each query value is URL-escaped, so the challenge and state pass through unchanged.
		return ServerConfig.WEBLOGIN_URL
			+ "?code_challenge=" + UnityWebRequest.EscapeURL(codeChallenge)
			+ "&state=" + UnityWebRequest.EscapeURL(state)
			+ "&platform=" + UnityWebRequest.EscapeURL(ServerConfig.PLATFORM);
	}

	public static void OpenLoginURL(string loginURL)
	{
		LinkURL.OpenURL(loginURL, false);
	}
}
