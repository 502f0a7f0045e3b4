/*
 * Groups APICalls that are sent together in one POST, with an optional completion callback and the
 * one-refresh latch.
 */
using System;
using System.Collections.Generic;

public class APIRequest
{
	readonly List<APICall> apiCalls = new List<APICall>();
	private Action completedCallback;

	public List<APICall> ApiCalls { get { return this.apiCalls; } }
	public Action CompletedCallback { get { return this.completedCallback; } }
	// Auth-refresh retry latch: one 401 refresh-and-retry per request, else a repeating 401 recurses forever.
	public bool RefreshRetried { get; set; }

	public APIRequest(Action completedCb = null)
	{
		this.completedCallback = completedCb;
	}

	/// <summary>
	/// Returns this so calls chain, as in new APIRequest(cb).AddAPICall(a).AddAPICall(b).
	/// </summary>
	public APIRequest AddAPICall(APICall apiCall)
	{
		apiCalls.Add(apiCall);
		return this;
	}
}
