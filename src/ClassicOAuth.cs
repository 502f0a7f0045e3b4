/*
 * Signs requests for the older server using OAuth 1.0 with HMAC-SHA1. The constructor seeds
 * urlParamsDictionary with the base oauth entries, and each signature renews their nonce and
 * timestamp. The token
 * methods add or remove the token entries and persist tokens through SaveHandler. Both signature
 * methods join those entries with the request's own data into a base string, which
 * GenerateSignature hashes with a key made from the consumer secret and token secret.
 * BuildOAuthParams renders the same entries in quoted key="value" form.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class ClassicOAuth {

	string oauthConsumerKey;
	string oauthConsumerSecret;
	string oauthToken;
	string oauthTokenSecret;

	/// <summary>
	/// Renewed by each signature, so no two requests from one instance share a nonce, and
	/// BuildOAuthParams renders those of the last signature.
	/// </summary>
	string oauthNonce;
	string oauthTimeStamp;

	const string oauthMethod = "HMAC-SHA1";
	const string oauthVersion = "1.0";

	/// <summary>
	/// Holds the oauth entries used both by the signature bases and by BuildOAuthParams.
	/// </summary>
	private Dictionary<string, string> urlParamsDictionary = new Dictionary<string, string>();

	public ClassicOAuth(string consumerKey, string consumerSecret)
	{
		this.oauthConsumerKey = consumerKey;
		this.oauthConsumerSecret = consumerSecret;
		
		this.oauthNonce = GetNonce();
		this.oauthTimeStamp = GetTimestamp();
		
		GenerateBaseParams();
	}

	public string GenerateRequestSignature(string url, string HTTP_Method, Dictionary<string, string> moreParams, bool doubleEncoding = false)
	{
		this.urlParamsDictionary["oauth_nonce"] = this.oauthNonce = GetNonce();
		this.urlParamsDictionary["oauth_timestamp"] = this.oauthTimeStamp = GetTimestamp();
	    string signatureBase = GenerateSignatureBase(url, HTTP_Method, moreParams);
		return GenerateSignature(signatureBase);
	}

	public string GenerateUrbanSignature(string url, string HTTP_Method, string moreParams)
	{
		this.urlParamsDictionary["oauth_nonce"] = this.oauthNonce = GetNonce();
		this.urlParamsDictionary["oauth_timestamp"] = this.oauthTimeStamp = GetTimestamp();
	    string signatureBase = GenerateUrbanSignatureBase(url, HTTP_Method, moreParams);
		return GenerateSignature(signatureBase);
	}

	#region Private_Methods
	private string GetNonce()
	{
		return Guid.NewGuid().ToString("N");
	}

	private string GetTimestamp(){
		// Whole seconds since the Unix epoch, with the fraction cut off: 12345.678 becomes
		// "12345". The comma is replaced first for cultures that write the decimal mark as a
		// comma.
		string timestamp = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds.ToString();
		timestamp = timestamp.Replace (',', '.');
		timestamp = timestamp.Substring (0, timestamp.IndexOf ("."));
		return timestamp;
	}
	
	private void GenerateBaseParams()
	{
		// The realm goes in this dictionary, but both signature bases skip it by key.
		this.urlParamsDictionary.Add (Uri.EscapeDataString("oauth_realm"), ServerConfig.CLASSIC_API_URL);
		this.urlParamsDictionary.Add(Uri.EscapeDataString("oauth_consumer_key"), Uri.EscapeDataString(this.oauthConsumerKey));
		this.urlParamsDictionary.Add(Uri.EscapeDataString("oauth_nonce"), Uri.EscapeDataString(this.oauthNonce));
		this.urlParamsDictionary.Add (Uri.EscapeDataString ("oauth_signature_method"), Uri.EscapeDataString (ClassicOAuth.oauthMethod));
		this.urlParamsDictionary.Add(Uri.EscapeDataString("oauth_timestamp"), Uri.EscapeDataString(this.oauthTimeStamp));

		this.urlParamsDictionary.Add (Uri.EscapeDataString ("oauth_version"), Uri.EscapeDataString (ClassicOAuth.oauthVersion));
	}

	public void AddRequestToken(string t, string ts)
	{
		this.oauthToken = t;
		this.oauthTokenSecret = ts;
		
		// Persisted through SaveHandler. The indexer assignments overwrite, so calling again
		// replaces the previous token.
		SaveHandler.SetValue ("REQUEST_TOKEN", this.oauthToken);
		SaveHandler.SetValue ("REQUEST_TOKEN_SECRET", this.oauthTokenSecret);

		// oauth_version is removed and re-inserted after the token entries are added.
		this.urlParamsDictionary.Remove ("oauth_version");
		this.urlParamsDictionary ["oauth_token"] = t;
		this.urlParamsDictionary ["oauth_version"] = ClassicOAuth.oauthVersion;
	}

	public void AddAccessToken(string t, string ts)
	{
		this.oauthToken = t;
		this.oauthTokenSecret = ts;
		
		SaveHandler.SetValue ("ACCESS_TOKEN", this.oauthToken);
		SaveHandler.SetValue ("ACCESS_TOKEN_SECRET", this.oauthTokenSecret);

		this.urlParamsDictionary.Remove ("oauth_version");
		this.urlParamsDictionary ["oauth_token"] = t;
		this.urlParamsDictionary ["oauth_version"] = ClassicOAuth.oauthVersion;
	}

	/// <summary>
	/// Removes the token entries and re-inserts oauth_version after the removals.
	/// </summary>
	public void RemoveTokens()
	{
		this.oauthToken = "";
		this.oauthTokenSecret = "";

		this.urlParamsDictionary.Remove ("oauth_version");
		this.urlParamsDictionary.Remove ("oauth_token");
		this.urlParamsDictionary.Remove ("oauth_token_secret");

		this.urlParamsDictionary ["oauth_version"] = ClassicOAuth.oauthVersion;
	}
	
	/// <summary>
	/// Produces every entry, realm included, as key="value" followed by a comma, so the result ends
	/// with a trailing comma, as in oauth_nonce="n",oauth_version="1.0",.
	/// </summary>
	public string BuildOAuthParams()
	{
		string oAuthParams = "";

		foreach (KeyValuePair<string, string> entry in this.urlParamsDictionary)
		{
			oAuthParams += entry.Key+"=\""+entry.Value+"\",";
		}
		
		return oAuthParams;
	}

	/// <summary>
	/// Joins the oauth entries (without the realm) and then moreParams as k=v pairs separated by
	/// &amp;. It returns the upper-cased method, the escaped URL and the escaped parameter string
	/// joined by &amp;, so "post" becomes "POST".
	/// </summary>
	private string GenerateSignatureBase(string url, string HTTP_Method, Dictionary<string, string> moreParams)
	{
		string oauthParams = string.Empty;

		int iParams = urlParamsDictionary.Keys.Count;
		int iMoreParams = moreParams.Keys.Count;
		int iParam = 0;

		foreach (KeyValuePair<string, string> entry in this.urlParamsDictionary)
		{
			if (entry.Key.Equals("oauth_realm")) {
				iParam++;
			} else {
				oauthParams += entry.Key + "=" + entry.Value;
				if ((iParam = iParam + 1) != iParams) {
					oauthParams += "&";
				}
			}
		}
		// The & between the two groups is added only when extra parameters exist.
		if (iMoreParams > 0) {
			oauthParams += "&";
		}

		iParam = 0;
		foreach (KeyValuePair<string, string> moreEntry in moreParams)
		{
			oauthParams += moreEntry.Key + "=" + moreEntry.Value;
			if ((iParam = iParam + 1) != iMoreParams) {
				oauthParams += "&";
			}
		}
		
		return HTTP_Method.ToUpperInvariant() + "&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(oauthParams);
	}

	/// <summary>
	/// Like GenerateSignatureBase, but the request data is one string appended as
	/// request=&lt;escaped data&gt;. The whole parameter string is then escaped again with
	/// AcuteUtils.EscapeDataLongString, so the data ends up escaped twice.
	/// </summary>
	private string GenerateUrbanSignatureBase(string url, string HTTP_Method, string moreParams)
	{
		string oauthParams = string.Empty;
		string escapedRequest = string.Empty;
		
		int iParams = urlParamsDictionary.Keys.Count;
		int iParam = 0;
		
		foreach (KeyValuePair<string, string> entry in this.urlParamsDictionary)
		{
			if (entry.Key.Equals("oauth_realm")) {
				iParam++;
			} else {
				oauthParams += entry.Key + "=" + entry.Value;
				if ((iParam = iParam + 1) != iParams) {
					oauthParams += "&";
				}
			}
		}

		oauthParams += "&";
		escapedRequest = AcuteUtils.EscapeDataLongString(moreParams);

		return HTTP_Method.ToUpperInvariant() + "&" + Uri.EscapeDataString(url) + "&" + AcuteUtils.EscapeDataLongString(oauthParams+"request="+escapedRequest);
	}

	/// <summary>
	/// The key is the escaped consumer secret, &amp;, and the escaped token secret, or the consumer
	/// secret and a bare &amp; when no token was set. The base is hashed with HMAC-SHA1 and
	/// Base64-encoded, and '+' is turned into %2B so it is not read as a space in form or query
	/// data.
	/// </summary>
	private string GenerateSignature(string signatureBase)
	{
		string signingKey = "";

		if (this.oauthToken != null && this.oauthTokenSecret != null) {
			signingKey = Uri.EscapeDataString (this.oauthConsumerSecret) + "&" + Uri.EscapeDataString (this.oauthTokenSecret);
		} else {
			signingKey = Uri.EscapeDataString (this.oauthConsumerSecret) + "&";
		}
		
		HMACSHA1 hmacsha1 = new HMACSHA1(new ASCIIEncoding().GetBytes(signingKey));
		
		string signatureString = Convert.ToBase64String(hmacsha1.ComputeHash(new ASCIIEncoding().GetBytes(signatureBase)));
		signatureString = signatureString.Replace ("+", "%2B");
		
		return signatureString;
	}
	#endregion
}
