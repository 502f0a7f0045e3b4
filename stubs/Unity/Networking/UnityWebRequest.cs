/*
 * Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP
 * through one shared HttpClient (redirects followed, as Unity does), file:// URIs read from disk.
 * The transfer runs on the thread pool; the operation's isDone turns true when it has ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private byte[] body;
        private volatile bool done;
        private UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; }
        public int timeout { get; set; } // seconds, 0 = none
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return done; } }

        /// <summary>
        /// Unlike Unity, this constructor attaches a DownloadHandler that keeps the body. In Unity,
        /// new UnityWebRequest(url, method) leaves downloadHandler null, and only helpers such as
        /// Get attach one.
        /// </summary>
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST");
            request.body = formData.Encode();
            request.headers.Add(new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded"));
            return request;
        }

        // Form-style escaping as Unity's: space becomes '+', other reserved bytes %XX (UTF-8).
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// This stub runs no checks here. Unity throws ArgumentException for a null or empty name,
        /// and InvalidOperationException once SendWebRequest has been called.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its contents cannot be changed");
            operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Transfer);
            return operation;
        }

        // Aborts a running transfer; the request ends as a ConnectionError "Request aborted".
        public void Dispose()
        {
            if (!done) abort.Cancel();
        }

        private async Task Transfer()
        {
            byte[] received = null;
            try
            {
                Uri target;
                if (!Uri.TryCreate(url, UriKind.Absolute, out target))
                {
                    Finish(Result.ConnectionError, 0, "Malformed URL", null);
                    return;
                }
                if (target.IsFile)
                {
                    received = await File.ReadAllBytesAsync(target.LocalPath, abort.Token);
                    Complete(200, null, received);
                    return;
                }

                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), target))
                using (CancellationTokenSource limit = CancellationTokenSource.CreateLinkedTokenSource(abort.Token))
                {
                    if (body != null) message.Content = new ByteArrayContent(body);
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        // Content-Type (and other content headers) go on the content.
                        if (message.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            message.Content.Headers.Remove(h.Key);
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        {
                            message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (timeout > 0) limit.CancelAfter(TimeSpan.FromSeconds(timeout));

                    using (HttpResponseMessage response = await client.SendAsync(message, limit.Token))
                    {
                        received = await response.Content.ReadAsByteArrayAsync(limit.Token);
                        int code = (int)response.StatusCode;
                        string reason = response.ReasonPhrase ?? "";
                        Complete(code, code >= 200 && code < 300 ? null : ("HTTP/1.1 " + code + " " + reason).TrimEnd(), received);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, 0, abort.IsCancellationRequested ? "Request aborted" : "Request timeout", null);
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
            {
                Finish(Result.ConnectionError, 0, "Cannot connect to destination host", null);
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, 0, e.Message, null);
            }
        }

        private void Complete(int code, string httpError, byte[] bytes)
        {
            if (httpError != null)
            {
                Finish(Result.ProtocolError, code, httpError, bytes);
            }
            else if (!downloadHandler.Receive(bytes ?? Array.Empty<byte>()))
            {
                Finish(Result.DataProcessingError, code, "Data Processing Error, see Download Handler error", bytes);
            }
            else
            {
                Finish(Result.Success, code, null, bytes);
            }
        }

        /// <summary>
        /// Finish runs on the thread-pool thread that carried the transfer, so result, error,
        /// responseCode and isDone can change in the middle of a frame. Unity updates them on the
        /// main thread.
        /// </summary>
        private void Finish(Result outcome, long code, string message, byte[] bytes)
        {
            if (bytes != null && outcome != Result.Success) downloadHandler.data = bytes;
            responseCode = code;
            error = message;
            result = outcome;
            done = true; // written last: the main thread reads the other fields once it sees this
            operation.SetDone();
        }
    }

    // What SendWebRequest returns; its isDone turns true (and `completed` fires) once the transfer has ended.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }
    }
}
