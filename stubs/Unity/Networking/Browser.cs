/*
 * Stands in for the player's web browser behind Application.OpenURL: GETs the URL on a background
 * task, following redirects (loopback listeners included), and keeps the last URL and final page.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class Browser
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 20
        });
        private static int opened;

        public static string LastUrl;
        public static string LastPage; // null until the last opened page has loaded

        public static void Open(string url)
        {
            int id = Interlocked.Increment(ref opened);
            LastUrl = url;
            LastPage = null;
            SynchronizationContext main = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                string warning = null;
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        string page = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            warning = "Browser: " + url + " answered " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                        if (id == Volatile.Read(ref opened)) LastPage = page;
                    }
                }
                catch (Exception e)
                {
                    warning = "Browser: cannot open " + url + " (" + e.Message + ")";
                }
                // The log goes out on the main thread when there is one, as Unity raises log events there.
                if (warning == null) return;
                if (main != null) main.Post(_ => Debug.LogWarning(warning), null);
                else Debug.LogWarning(warning);
            });
        }
    }
}
