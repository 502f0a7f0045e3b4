/*
 * Has the same shape as APICall but builds its URL from CLASSIC_API_URL, the older server's base,
 * instead of API_URL.
 */
using System;
using System.Collections.Generic;

public class ClassicAPICall
{
	private string apiURLRaw;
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

	public ClassicAPICall(string api, Dictionary<string, object> parms, Action<Data, ErrorsData> success = null, Action<string> fail = null, bool noAPIInURL = false)
	{
		this.apiURLRaw = api;
		// For example, "user.get" gives CLASSIC_API_URL followed by "user/get.php"; a null name
		// throws here.
		this.apiURL = ServerConfig.CLASSIC_API_URL + api.Replace(".", "/") + ".php";
        // A null parameter set becomes an empty dictionary.
        this.parameters = parms == null ? new Dictionary<string, object>() : parms;
		this.successCallback = success;
		this.failedCallback = fail;
		this.removeAPIFromURL = noAPIInURL;
	}
}
