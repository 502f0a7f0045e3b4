/* Stand-in for the game's server: a small HTTP server on 127.0.0.1 holding an in-memory state seeded from data.json.
 *
 * Start it alone:  dotnet run --project stubs/GameServer -- --port 5080 [--data file]
 * (prints BASE_URL, API_URL and WEBLOGIN_URL; runs until Ctrl+C or stdin closes). Tests call Server.Start() in-process.
 *
 * Pages:  GET weblogin?code_challenge=&state=&platform=&redirect_uri=  -> 302 to redirect_uri?code=..&state=..
 *         GET files/<name> (files/ folder), GET status.json, GET play, GET discord (the discord section's pages),
 *         GET site/<path> (the game's site: a page naming the path, kept in SitePagesVisited).
 * API:    POST api/ with form field requests=[{"call":name,"params":{...}}] -> {name: {"data":{...},"errors":[{"id","code"}]}}.
 *         Calls other than "auth." ones and the public "general.config" need "Authorization: Bearer <access_token>",
 *         else the whole POST answers 401.
 * Calls:  auth.token {code, code_verifier, redirect_uri} -> {access_token, refresh_token, expires_in, player_id}
 *         auth.refresh {refresh_token} -> same keys
 *         player.get {} -> {id, name, levelNumber, registrationTime, isFriend, grade, pictureURL}
 *         general.config {} -> {timestampNextDailyRefresh, discord: {enabled, applicationId, playURL, serverURL}}
 *         discord.link {code, codeVerifier, redirectUri} -> {accessToken, expiresAt, rewarded}
 *         discord.token {} -> {accessToken, expiresAt}
 *         discord.inviteCreate {} -> {secret, partyId, expiresAt, joinURL}
 *         discord.inviteJoin {secret} -> {hostId, hostName, roomId}
 *         telemetry.log {clientSession, installId, clientVersion, platform, deviceModel, operatingSystem, systemMemory, events} -> {stored}
 * Error ids: 1 invalid_params, 2 invalid_refresh_token, 3 invalid_grant, 6 2fa_required, 7 discord_not_linked,
 *            8 invalid_invite, 404 unknown_call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public sealed partial class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly string filesDir;
        readonly List<string[]> batches = new List<string[]>();
        int inFlight, maxInFlight;
        string lastAuthorization;

        public string BaseUrl { get; }
        public string ApiUrl => BaseUrl + "api/";
        public string WebLoginUrl => BaseUrl + "weblogin";

        // Test hooks
        public int ResponseDelayMs { get; set; }
        public readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> CallDelayMs = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
        public int MaxConcurrentApiPosts { get { lock (gate) return maxInFlight; } }
        public List<string[]> ApiBatches { get { lock (gate) return new List<string[]>(batches); } }
        public string LastAuthorization { get { lock (gate) return lastAuthorization; } }
        public int FileRequests { get { lock (gate) return fileRequests; } }
        int fileRequests;

        Server(string dataFile, string filesDir, int port)
        {
            this.filesDir = filesDir;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Seed(dataFile);
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public static Server Start(int port = 0, string dataFile = null)
        {
            string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
            if (port == 0)
            {
                // Ask the system for a free port, then hand it to HttpListener.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new Server(dataFile ?? Path.Combine(dir, "data.json"), Path.Combine(dir, "files"), port);
        }

        public void Stop()
        {
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }

        public static void Main(string[] args)
        {
            int port = 0;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            Server server = Start(port, data);
            Console.WriteLine("BASE_URL=" + server.BaseUrl);
            Console.WriteLine("API_URL=" + server.ApiUrl);
            Console.WriteLine("WEBLOGIN_URL=" + server.WebLoginUrl);
            ManualResetEventSlim done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; } // Stop() closed the listener
                _ = Task.Run(() => Handle(ctx));
            }
        }

        async Task Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            string path = req.Url.AbsolutePath.Trim('/');
            try
            {
                if (req.HttpMethod == "POST" && path == "api") await Api(req, res);
                else if (req.HttpMethod != "GET") Send(res, 405, "text/plain", "GET or POST api/ only");
                else if (path == "weblogin") WebLogin(req, res);
                else if (path.StartsWith("site/")) SitePage(req, res);
                else if (path == "status.json") Send(res, 200, "application/json", Status().ToJsonString());
                else if (path.StartsWith("files/")) { lock (gate) fileRequests++; ServeFile(res, path.Substring(6)); }
                else if (path == "play" || path == "discord")
                    Send(res, 200, "text/html; charset=utf-8", "<!doctype html><html><body><h2>" + path + "</h2><p>"
                        + WebUtility.HtmlEncode(req.Url.Query) + "</p></body></html>");
                else Send(res, 404, "text/plain", "not found");
            }
            catch (Exception e)
            {
                try { Send(res, 500, "text/plain", e.Message); } catch (Exception) { }
            }
        }

        async Task Api(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = await reader.ReadToEndAsync();
            JsonArray list = null;
            string field = FormField(body, "requests");
            try { list = field == null ? null : JsonNode.Parse(field) as JsonArray; } catch (Exception) { }
            if (list == null)
            {
                Send(res, 400, "text/plain", "form field 'requests' must hold a JSON list");
                return;
            }
            List<(string Name, JsonObject Params)> calls = list.Select(n => (Str(n as JsonObject, "call") ?? "",
                (n as JsonObject)?["params"] as JsonObject ?? new JsonObject())).ToList();
            string auth = req.Headers["Authorization"];
            lock (gate)
            {
                batches.Add(calls.Select(c => c.Name).ToArray());
                lastAuthorization = auth;
                maxInFlight = Math.Max(maxInFlight, ++inFlight);
                CountCalls(calls.Select(c => c.Name), 1);
            }
            string answer;
            try
            {
                int delay = ResponseDelayMs + calls.Sum(c => CallDelayMs.TryGetValue(c.Name, out int ms) ? ms : 0);
                if (delay > 0) await Task.Delay(delay);
                lock (gate)
                {
                    int player = PlayerFor(auth);
                    bool needsToken = calls.Exists(c => !c.Name.StartsWith("auth.") && c.Name != "general.config");
                    answer = needsToken && player == 0 ? null : RunBatch(calls, player).ToJsonString();
                }
            }
            finally
            {
                // Lowered before answering, so the client's next POST never overlaps this one in the count.
                lock (gate) { inFlight--; CountCalls(calls.Select(c => c.Name), -1); }
            }
            if (answer == null) Send(res, 401, "text/plain", "");
            else Send(res, 200, "application/json", answer);
        }

        JsonObject RunBatch(List<(string Name, JsonObject Params)> calls, int player)
        {
            JsonObject answer = new JsonObject();
            foreach ((string name, JsonObject p) in calls)
            {
                JsonObject data = new JsonObject();
                JsonArray errors = new JsonArray();
                try
                {
                    if (!handlers.TryGetValue(name, out Func<int, JsonObject, JsonObject> handler)) throw new CallError(404, "unknown_call");
                    if (twoFactor.TryGetValue(name, out string code) && Str(p, "2FACode") != code) throw new CallError(6, "2fa_required");
                    data = handler(player, p);
                }
                catch (CallError e)
                {
                    errors.Add(new JsonObject { ["id"] = e.Id, ["code"] = e.Code });
                }
                answer[name] = new JsonObject { ["data"] = data, ["errors"] = errors };
            }
            return answer;
        }

        void ServeFile(HttpListenerResponse res, string name)
        {
            string file = Path.Combine(filesDir, name);
            if (name.Length == 0 || name != Path.GetFileName(name) || !File.Exists(file))
            {
                Send(res, 404, "text/plain", "not found");
                return;
            }
            string type = Path.GetExtension(name).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".json" => "application/json",
                ".html" => "text/html; charset=utf-8",
                ".txt" => "text/plain; charset=utf-8",
                _ => "application/octet-stream"
            };
            Send(res, 200, type, File.ReadAllBytes(file));
        }

        static string FormField(string body, string key)
        {
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == key) return WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return null;
        }

        static void Send(HttpListenerResponse res, int status, string type, string text)
        {
            Send(res, status, type, Encoding.UTF8.GetBytes(text));
        }

        static void Send(HttpListenerResponse res, int status, string type, byte[] body)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
            res.Close();
        }

        sealed class CallError : Exception
        {
            public readonly int Id;
            public readonly string Code;
            public CallError(int id, string code) : base(code) { Id = id; Code = code; }
        }
    }
}
