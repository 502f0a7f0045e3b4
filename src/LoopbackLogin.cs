/*
 * Start opens a TCP listener on a free loopback port, returns the redirect URI, and serves plain
 * HTTP on a background thread until a request carries a code. That code and its state are then
 * posted to the main-thread context captured at Start, and the listener closes. The static
 * listener field marks the live attempt: Serve, the timeout timer and Stop all compare against it,
 * so a newer Start makes older threads and timers stand down. PreparePage should run on the main
 * thread first for the localized page; otherwise a bare fallback page is served.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// One-shot login callback catcher. The website bounces the player's browser back to
// http://127.0.0.1:<port>/ur-login?code=…&state=… on the same machine. Bound to the
// loopback address only: nothing off this machine can reach it.

public static class LoopbackLogin
{
    const string Path = "/ur-login";

    // The listener never outlives one abandoned attempt.
    const int LifetimeMs = 5 * 60 * 1000;

    static TcpListener listener;
    static SynchronizationContext mainThread;
    // Held so the timer is not collected before it fires.
    static Timer lifetime;

    // Start listening. Returns the redirect URI, or null when nothing could be opened,
    // and the caller falls back to another redirect.
    public static string Start(System.Action<string, string> onCode)
    {
        // Closing any earlier listener first keeps only one attempt live. Its thread sees the
        // field change and exits.
        Stop();
        mainThread = SynchronizationContext.Current; // Unity main thread, captured

        try
        {
            // Port 0 lets the system choose a free port, which is read back below.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
        }
        catch (Exception)
        {
            listener = null;
            return null;
        }

        // The thread and timer hold this reference, so they only ever act on this attempt and
        // never on a later one.
        TcpListener own = listener;
        int port = ((IPEndPoint) own.LocalEndpoint).Port;

        new Thread(() => Serve(own, onCode)) { IsBackground = true, Name = "LoopbackLogin" }.Start();

        // Never let it outlive one abandoned attempt.
        lifetime = new Timer(_ => { if (listener == own) Stop(); }, null, LifetimeMs, Timeout.Infinite);

        return "http://127.0.0.1:" + port + Path;
    }

    public static void Stop()
    {
        TcpListener old = listener;
        listener = null;
        try { old?.Stop(); } catch { /* already gone */ }
    }

    static void Serve(TcpListener own, System.Action<string, string> onCode)
    {
        while (listener == own)
        {
            TcpClient client;
            try { client = own.AcceptTcpClient(); }
            catch { return; } // Stop() pulled the listener out from under a blocked Accept

            using (client)
            {
                try
                {
                    // A client that sends nothing for five seconds makes Read throw. The catch
                    // below drops that client, and the loop waits for the next one.
                    client.ReceiveTimeout = 5000;
                    NetworkStream stream = client.GetStream();

                    byte[] buffer = new byte[8192];
                    // Only this first read is parsed, at most 8192 bytes, and it must include the
                    // request line.
                    int read = stream.Read(buffer, 0, buffer.Length);
                    string request = Encoding.ASCII.GetString(buffer, 0, Math.Max(0, read));

                    // "GET /ur-login?code=a&state=b HTTP/1.1" splits into three words, and the
                    // second is the target.
                    string[] requestLine = request.Split('\n')[0].Split(' ');
                    string target = requestLine.Length > 1 ? requestLine[1] : "";
                    if (!target.StartsWith(Path)) { Respond(stream, "404 Not Found", ""); continue; }

                    string code = Query(target, "code"), state = Query(target, "state");
                    // The page is sent even when there is no code, and such a request leaves the
                    // listener waiting.
                    Respond(stream, "200 OK", Page());
                    if (string.IsNullOrEmpty(code)) continue;

                    // Stopped before posting, so no further request is accepted once a code has
                    // arrived.
                    Stop();
                    // If no context was captured at Start, the code is dropped.
                    if (mainThread != null) mainThread.Post(_ => onCode(code, state), null);
                    return;
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }
    }

    // What the player's browser shows. Prepared on the main thread — the T helper
    // talks to Unity and cannot run on the background listener thread.
    public static void PreparePage()
    {
        // The translated text is HTML-encoded before it is placed in the page markup.
        page = "<!doctype html><html><head><meta charset=\"utf-8\"><title>Urban Rivals</title></head>" +
            "<body style=\"background:#0b0c10;color:#fff;font-family:sans-serif;text-align:center;padding-top:20vh\">" +
            "<h2>Urban Rivals</h2><p>" + WebUtility.HtmlEncode(T._("You can close this window and come back on the application.")) + "</p></body></html>";
    }
    static string page;
    static string Page() => page ?? "<!doctype html><html><body>Urban Rivals</body></html>";

    static void Respond(NetworkStream stream, string status, string html)
    {
        // Content-Length is the UTF-8 byte count of the body, not its character count.
        byte[] body = Encoding.UTF8.GetBytes(html);
        byte[] head = Encoding.ASCII.GetBytes(
            "HTTP/1.1 " + status + "\r\nContent-Type: text/html; charset=utf-8\r\n" +
            "Content-Length: " + body.Length + "\r\nConnection: close\r\nCache-Control: no-store\r\n\r\n");
        stream.Write(head, 0, head.Length);
        stream.Write(body, 0, body.Length);
        stream.Flush();
    }

    static string Query(string target, string key)
    {
        // The first matching key wins, and terms with an empty key are skipped. A '+' becomes a
        // space before unescaping, so "x+y%2Bz" yields "x y+z". Returns null when there is no
        // query or the key is absent.
        int q = target.IndexOf('?');
        if (q < 0) return null;
        string[] terms = target.Substring(q + 1).Split('&');
        for (int i = 0; i < terms.Length; i++)
        {
            int eq = terms[i].IndexOf('=');
            if (eq > 0 && terms[i].Substring(0, eq) == key)
                return Uri.UnescapeDataString(terms[i].Substring(eq + 1).Replace('+', ' '));
        }
        return null;
    }
}
