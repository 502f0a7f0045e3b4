/*
 * Groups ClassicAPICalls with an optional completion callback; AddAPICall returns this for
 * chaining.
 */
using System;
using System.Collections.Generic;

public class ClassicAPIRequest
{
	readonly List<ClassicAPICall> apiCalls = new List<ClassicAPICall>();
	private Action completedCallback;

	public List<ClassicAPICall> ApiCalls { get { return this.apiCalls; } }
	public Action CompletedCallback { get { return this.completedCallback; } }

	public ClassicAPIRequest(Action completedCb = null)
	{
		this.completedCallback = completedCb;
	}

	public ClassicAPIRequest AddAPICall(ClassicAPICall apiCall)
	{
		apiCalls.Add(apiCall);
		return this;
	}
}
