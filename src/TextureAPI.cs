/*
 * Delivers textures by URL from a memory cache of up to a hundred entries, then an optional disk
 * cache, then a network download. LoadTexture queues a request. ProcessNextImage works from the
 * head of the queue: it drops requests whose caller is gone, answers memory hits at once, and adds
 * later requests for a URL already downloading to that URL's waiters. DownloadImage loads from
 * disk or the network, fills both caches and calls every waiter. Character pictures may come from
 * an asset bundle first.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class TextureAPI
{
	/// <summary>
	/// Keyed by full URL in the order added; when adding a texture pushes it past MAX_CACHE, the
	/// oldest entry is removed.
	/// </summary>
	private static OrderedDictionary<string, Texture> textureCache = new OrderedDictionary<string, Texture>();

	private static List<TextureQueueItem> textureQueue = new List<TextureQueueItem>();
	private static bool isProcessing = false;
	private const int MAX_CACHE = 100;

	// Waiters registered for a URL already being downloaded (see ProcessNextImage).
	private static readonly Dictionary<string, List<Action<Texture>>> inFlight =
		new Dictionary<string, List<Action<Texture>>>();

	/// <summary>
	/// Clears the local cache.
	/// </summary>
	public static void ClearCache()
	{
		// Only the memory tier is cleared; the disk cache and in-flight downloads are left
		// untouched.
		textureCache.Clear();
	}

	/// <summary>
	/// Checks if the cached AssetBundle is more recent than the card. If so, uses it, elese calls the server to download image from url.
	/// </summary>
	/// <param name="caller">The calling GameObject</param>
	/// <param name="url">The full URL of the requested image file</param>
	/// <param name="cb">Callback (Texture2D)</param>
	public static void LoadCharacterPictureTexture(GameObject caller, string url, int year, long timestampLastUpdate, Action<Texture> cb)
	{
		if (url == null || url.Length <= 0)
			return;

		// A card updated at or after the bundle's timestamp is downloaded; older cards try the
		// bundle first and fall back to a download when it yields no texture.
		if (timestampLastUpdate >= AssetBundleConfig.TIMESTAMP_LAST_UPDATE)
		{
			LoadTexture(caller, url, cb);
		}
		else
		{
			// The bundle is searched by the last URL segment together with the year; for example,
			// ".../cards/abc.png" gives "abc.png".
			AssetBundlesHandler.GetCharacterPictureFromBundle(url.Split("/").Last(), year, (Texture2D texture) =>
			{
				if (texture == null)
				{
					LoadTexture(caller, url, cb);
					return;
				}

				cb?.Invoke(texture);
			});
		}
	}

	/// <summary>
	/// Calls the server to download image from url.
	/// </summary>
	/// <param name="caller">The calling GameObject.</param>
	/// <param name="url">The full URL of the requested image file.</param>
	/// <param name="cb">Callback (Texture)</param>
	public static void LoadTexture(GameObject caller, string url, Action<Texture> cb)
	{
		// A null or empty URL returns before anything is queued, so its callback is never called.
		if (url == null || url.Length <= 0)
			return;

		TextureQueueItem item = new TextureQueueItem(caller, url, cb);
		textureQueue.Add(item);

		if (!isProcessing)
			ProcessNextImage();
	}

	private static void ProcessNextImage()
	{
		if (textureQueue.Count < 1)
			return;

		// A destroyed GameObject compares equal to null in Unity, so requests from callers that
		// are gone are dropped without a callback.
		if (textureQueue[0].Caller == null)
		{
			textureQueue.RemoveAt(0);
			ProcessNextImage();
			return;
		}

		string url = textureQueue[0].URL;
		Action<Texture> cb = textureQueue[0].Callback;
		textureQueue.RemoveAt(0);

		// A memory hit answers synchronously and moves straight on to the next queued request.
		if (textureCache.ContainsKey(url))
		{
			if (cb != null)
				cb(textureCache[url]);

			isProcessing = false;
			ProcessNextImage();
			return;
		}

		// Requests coalesce by URL : only the first one downloads, every later one waits for its result.
		if (inFlight.TryGetValue(url, out List<Action<Texture>> waiting))
		{
			waiting.Add(cb);
			return;
		}

		// The first requester's callback becomes the first waiter; DownloadImage takes the whole
		// list out before calling them.
		inFlight[url] = new List<Action<Texture>> { cb };
		Coroutines.FreeStart(DownloadImage(url));
	}

	// Disk tier in front of the download, for the URLs ImageDiskCache accepts.
	private static IEnumerator DownloadImage(string url)
	{
		DownloadedTextureParams textureParams = DownloadedTextureParams.Default;
		// Disk and network loads share these parameters, with a mipmap chain so the trilinear
		// filtering set later has levels to use.
		textureParams.mipmapChain = true;

		// Disk-cached files are loaded through a file:// UnityWebRequest.
		bool cacheable = ImageDiskCache.ShouldCache(url);
		Texture2D diskTexture = null;
		UnityWebRequest diskRequest;
		if (cacheable)
		{
			string path = ImageDiskCache.TryGet(url);
			if (path != null)
			{
				diskRequest = UnityWebRequestTexture.GetTexture(ImageDiskCache.FileUri(path), textureParams);
			using (diskRequest)
			{
				yield return diskRequest.SendWebRequest();
				if (diskRequest.result == UnityWebRequest.Result.Success)
					diskTexture = DownloadHandlerTexture.GetContent(diskRequest);
			}
				// A disk file that fails to load is invalidated, and the code falls through to a
				// network download.
				if (diskTexture == null)
					ImageDiskCache.Invalidate(url);
			}
		}

		// Disk hit : no network request. Miss : the texture is downloaded from the URL.
		UnityWebRequest www = diskTexture != null
			? null
			: UnityWebRequestTexture.GetTexture(url, textureParams);

		if (www != null)
			yield return www.SendWebRequest();

		// Removed before the callbacks run, so a request arriving afterwards starts its own
		// download or hits the memory cache.
		inFlight.Remove(url, out List<Action<Texture>> waiters);

		// A failed network request calls no waiter and caches nothing.
		if (www == null || www.result == UnityWebRequest.Result.Success)
		{
			Texture2D texture = diskTexture ?? DownloadHandlerTexture.GetContent(www);
			// Only a texture that came from the network is written to disk, as the raw response
			// bytes.
			if (cacheable && diskTexture == null && texture != null)
				ImageDiskCache.Store(url, www.downloadHandler.data);

			texture.filterMode = FilterMode.Trilinear;
			texture.anisoLevel = 4;
			if (!textureCache.ContainsKey(url))
			{
				textureCache.Add(url, texture);
				if (textureCache.Count > MAX_CACHE)
				{
					textureCache.Remove(textureCache.First().Key);
				}
			}

			if (waiters != null)
			{
				foreach (Action<Texture> callback in waiters)
				{
					try
					{
						callback?.Invoke(texture);
					}
					catch (Exception e)
					{
						// One waiter's dead callback must not deprive the other waiters of their image.
						Debug.LogException(e);
					}
				}
			}
		}

		www?.Dispose();
		isProcessing = false;
	}

	/// <summary>
	/// Keeps the caller so ProcessNextImage can skip requests whose GameObject has been destroyed.
	/// </summary>
	private struct TextureQueueItem
	{
		public GameObject Caller { get; }
		public string URL { get; }
		public Action<Texture> Callback { get; }

		public TextureQueueItem(GameObject caller, string url, Action<Texture> cb)
		{
			Caller = caller;
			URL = url;
			Callback = cb;
		}
	}
}
