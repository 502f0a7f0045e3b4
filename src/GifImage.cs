/*
 * Turns raw GIF bytes into one Sprite per frame and cycles those sprites on the sibling UI Image.
 * DecodeGif starts LoadGif, which reads a few tokens per rendered frame. Once the first frame
 * exists, Ready shows it, starts PlayGif and raises OnReady, while later frames are appended to
 * the same list that playback already reads. When decoding ends, the set goes to GifCache under
 * sourceUrl, so SetSourceUrl must be called before then. UseSharedFrames shows a cached set
 * without decoding, and each new load first drops the old lists (destroying the textures of a set
 * still decoding) and stops both coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ThreeDISevenZeroR.UnityGifDecoder;
using ThreeDISevenZeroR.UnityGifDecoder.Model;
using UnityEngine;
using UnityEngine.UI;

// GIF image widget: attach to a UI Image GameObject and call DecodeGif with the raw GIF bytes.
// The first frame is shown as soon as it is decoded, while the rest keep decoding.
// OnReady fires once the first frame is on screen.
public class GifImage : MonoBehaviour
{
    private Image image;
    /// <summary>
    /// Replaced with a new list rather than cleared, so a list shared with GifCache is never
    /// emptied under another user.
    /// </summary>
    private List<Sprite> frames = new List<Sprite>();
    private List<float> frameDelays = new List<float>();
    /// <summary>
    /// Index into frames of the sprite on screen; it is reset to 0 whenever the frames are
    /// released.
    /// </summary>
    private int currentFrame;
    private Coroutine loadGifCr;
    private Coroutine playGifCr;
    /// <summary>
    /// True while LoadGif builds a set that is not yet in GifCache, so ReleaseFrames destroys the
    /// textures of those frames, which nothing else holds.
    /// </summary>
    private bool decoding;

    // URL the currently-shown GIF was loaded from; used as the GifCache key.
    private string sourceUrl;

    public bool IsReady { get { return frames.Count > 0; } }
    public event Action OnReady;

    // Number of decoded frames.
    public int FrameCount { get { return frames.Count; } }

    // Sprite of the frame currently displayed.
    public Sprite CurrentSprite
    {
        get
        {
            if (frames.Count <= 0) return null;
            // The clamp keeps the index inside the list, e.g. currentFrame 5 with 3 frames returns
            // frames[2].
            return frames[Mathf.Clamp(currentFrame, 0, frames.Count - 1)];
        }
    }

    // Decodes the GIF bytes into this image's frames, then plays them on the same image.
    public void DecodeGif(byte[] bytes)
    {
        // A call on a destroyed component is a quiet no-op.
        if (this == null || bytes == null || bytes.Length == 0) return;
        image = GetComponent<Image>();
        // The old lists are dropped before the new decode starts, and StopAll ends any decode or
        // playback still running from the previous GIF.
        ReleaseFrames();
        StopAll();
        decoding = true;
        loadGifCr = StartCoroutine(LoadGif(bytes));
    }

    // Shows an already-decoded frame set (from GifCache) without decoding anything; the lists
    // are referenced, not copied.
    public void UseSharedFrames(List<Sprite> sharedFrames, List<float> delays)
    {
        // An empty or null set leaves the current animation untouched.
        if (sharedFrames == null || sharedFrames.Count == 0) return;

        image = GetComponent<Image>();
        ReleaseFrames();
        StopAll();
        frames = sharedFrames;
        frameDelays = delays;
        currentFrame = 0;
        Ready();
    }

    // Streams the GIF token by token, so the first frame is shown before the whole animation
    // has been decoded.
    private IEnumerator LoadGif(byte[] bytes)
    {
        List<Sprite> decoded = new List<Sprite>();
        List<float> delays = new List<float>();
        bool firstAnnounced = false;

        GifStream stream;
        // C# forbids yield return inside a try that has a catch, so only the constructor and each
        // token's decode are wrapped, and the yields stay outside.
        try
        {
            stream = new GifStream(bytes);
        }
        catch (Exception e)
        {
            Debug.LogWarning("GifImage: cannot open GIF stream (" + e.Message + ")");
            yield break;
        }

        using (stream)
        {
            int sinceYield = 0;
            while (stream.HasMoreData)
            {
                bool cannotDecode = false;
                try
                {
                    switch (stream.CurrentToken)
                    {
                        case GifStream.Token.Image:
                            // Fully qualified because this component's own class is also named
                            // GifImage.
                            ThreeDISevenZeroR.UnityGifDecoder.Model.GifImage gifImage = stream.ReadImage();
                            Texture2D tex = new Texture2D(stream.Header.width, stream.Header.height,
                                TextureFormat.ARGB32, false);
                            tex.SetPixels32(gifImage.colors);
                            // No mipmaps, and the texture is made non-readable, which frees the
                            // CPU-side pixel copy after upload.
                            tex.Apply(false, true);
                            Sprite frameSprite = Sprite.Create(tex,
                                new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                            decoded.Add(frameSprite);
                            delays.Add(gifImage.SafeDelaySeconds);
                            break;
                        case GifStream.Token.Comment:
                            // The comment body is consumed before advancing to the next token.
                            stream.ReadComment();
                            break;
                        default:
                            stream.SkipToken();
                            break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("GifImage: GIF decoding stopped early (" + e.Message + ")");
                    cannotDecode = true;
                }

                if (cannotDecode) break; // keep whatever decoded before the failure
                if (!firstAnnounced && decoded.Count > 0)
                {
                    firstAnnounced = true;
                    // frames now points at the decoded list itself, so PlayGif sees every later
                    // Add without another assignment.
                    frames = decoded;
                    frameDelays = delays;
                    Ready(); // first frame shown & OnReady fired while the rest keep decoding
                }

                // Return to the main thread every few tokens so decoding doesn't stall a frame.
                if (++sinceYield >= 4)
                {
                    sinceYield = 0;
                    yield return null;
                    if (this == null) yield break; // destroyed while we waited
                }
            }
        }

        // Also covers the case where no frame was announced; a failure before the first image
        // leaves frames empty here.
        frames = decoded;
        frameDelays = delays;

        if (frames.Count == 0)
        {
            Debug.LogWarning("GifImage: no frame decoded, nothing to play");
            yield break;
        }

        // Ready runs at most once per decode, so OnReady fires once.
        if (!firstAnnounced)
        {
            Ready();
        }

        decoding = false;
        GifCache.Store(sourceUrl, frames, frameDelays);
        // Needed because the PlayGif started by Ready exits at once while only one frame existed;
        // the restart cycles through the frames added since.
        RestartPlayback();
    }

    public void SetSourceUrl(string url)
    {
        sourceUrl = url;
    }

    private void Ready()
    {
        if (image != null)
        {
            image.color = Color.white;
            image.sprite = frames[0];
        }
        RestartPlayback();

        // Copied to a local first, so an unsubscribe between the null check and the call cannot
        // null the delegate.
        Action ready = OnReady;
        if (ready != null) ready();
    }

    private void RestartPlayback()
    {
        // Unity cannot start a coroutine on an inactive object; OnEnable restarts playback once
        // the object is active again.
        if (!isActiveAndEnabled || frames.Count == 0) return;

        if (playGifCr != null) StopCoroutine(playGifCr);
        playGifCr = StartCoroutine(PlayGif());
    }

    private void OnEnable()
    {
        if (frames.Count > 0) RestartPlayback();
    }

    private void OnDisable()
    {
        if (playGifCr != null)
        {
            StopCoroutine(playGifCr);
            playGifCr = null;
        }
    }

    private IEnumerator PlayGif()
    {
        // A single frame has nothing to rotate.
        while (frames.Count > 1)
        {
            if (image != null) image.sprite = frames[currentFrame];

            // A missing or non-positive delay becomes 0.1 s: delays [0, 0.05] show frame 0 for 0.1
            // s and frame 1 for 0.05 s.
            float delay = currentFrame < frameDelays.Count ? frameDelays[currentFrame] : 0.1f;
            if (delay <= 0f) delay = 0.1f;
            // Real time, so the animation keeps running while Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(delay);

            // frames.Count is read on each pass, so frames appended during decoding join the
            // cycle.
            currentFrame = (currentFrame + 1) % frames.Count;
        }

        playGifCr = null;
    }

    private void StopAll()
    {
        if (loadGifCr != null)
        {
            StopCoroutine(loadGifCr);
            loadGifCr = null;
        }
        if (playGifCr != null)
        {
            StopCoroutine(playGifCr);
            playGifCr = null;
        }
    }

    private void ReleaseFrames()
    {
        if (decoding) foreach (Sprite frame in frames) Destroy(frame.texture);
        decoding = false;
        frames = new List<Sprite>();
        frameDelays = new List<float>();
        currentFrame = 0;
    }

    private void OnDestroy()
    {
        StopAll();
        ReleaseFrames();
        OnReady = null;
    }
}
