/*
 * Describes one named server call: its name, parameters and callbacks. API.UrbanApiCalling sends
 * ApiURLRaw and Parameters inside the batch body and matches the reply section back by ApiURLRaw.
 */
using System;
using System.Collections.Generic;

// An API Call is an API entry point in the server that can be called from the game,
// this class represents each distinct call, that may or may not be part of a big
// request of multiple calls, each call has its own URL, callbacks and parameters.
public class APICall
{
	private string apiURLRaw; // raw url to know later what url this call is doing
	private string apiURL;
	private Dictionary<string, object> parameters;
	private Action<Data, ErrorsData> successCallback;
	private Action<string> failedCallback;
	private bool removeAPIFromURL;

	public string ApiURLRaw { get { return this.apiURLRaw; } }
	public string ApiURL { get { return (this.removeAPIFromURL ? this.apiURL.Replace("//api.", "//www.") : this.apiURL); } }
	public Dictionary<string, object> Parameters { get { return this.parameters; } }
	public Action<Data, ErrorsData> SuccessCallback { get { return this.successCallback; } }
	public Action<string> FailedCallback { get { return this.failedCallback; } }

	public APICall(string api, Dictionary<string, object> parms, Action<Data, ErrorsData> success = null, Action<string> fail = null, bool noAPIInURL = false)
	{
		this.apiURLRaw = api;
		// Dots become path segments: "discord.inviteJoin" gives API_URL followed by
		// "discord/inviteJoin.php". A null name throws here.
		this.apiURL = ServerConfig.API_URL + api.Replace(".", "/") + ".php";
        // A null parameter set becomes an empty dictionary, so the batch sends "params":{} rather
        // than null.
        this.parameters = parms == null ? new Dictionary<string, object>() : parms;
		this.successCallback = success;
		this.failedCallback = fail;
		this.removeAPIFromURL = noAPIInURL;
	}
}
