/*
 * Stand-in for UnityEngine.Networking.DownloadHandler, DownloadHandlerTexture, UnityWebRequestTexture
 * and DownloadedTextureParams. Texture bytes are decoded on the transfer's worker thread; the
 * Texture2D itself is made on first GetContent (the main thread).
 */
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        public string text { get { return Encoding.UTF8.GetString(data ?? Array.Empty<byte>()); } }

        // Takes a 2xx body; false when it cannot be processed (DataProcessingError).
        internal virtual bool Receive(byte[] bytes)
        {
            data = bytes;
            return true;
        }
    }

    public struct DownloadedTextureParams
    {
        public bool mipmapChain { get; set; }
        public bool linearColorSpace { get; set; }

        public static DownloadedTextureParams Default
        {
            get { return new DownloadedTextureParams { mipmapChain = true }; }
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private readonly DownloadedTextureParams parameters;
        private int width, height;
        private Color32[] pixels;
        private Texture2D texture;

        public DownloadHandlerTexture(DownloadedTextureParams parameters)
        {
            this.parameters = parameters;
        }

        internal override bool Receive(byte[] bytes)
        {
            data = bytes;
            return ImageCodec.TryDecode(bytes, out width, out height, out pixels);
        }

        // The decoded texture (the same one on every call), or null when the request has no image.
        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture handler = www?.downloadHandler as DownloadHandlerTexture;
            if (handler == null || handler.pixels == null) return null;
            if (handler.texture == null)
            {
                handler.texture = ImageCodec.ToTexture(handler.width, handler.height, handler.pixels, handler.parameters.mipmapChain);
            }
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri, DownloadedTextureParams parameters)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "GET");
            request.downloadHandler = new DownloadHandlerTexture(parameters);
            return request;
        }
    }
}
