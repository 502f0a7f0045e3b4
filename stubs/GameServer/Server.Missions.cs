/* Stand-in for the game's server: the missions side of its state (missions and the logged-in player's progress on
 * them, the season and its claimed levels, weekly stories, Kate's contract, friend dares, the followed players online,
 * the card collection, the news) and its calls. Every answer is computed from the request and this state.
 *
 * Calls:  missions.list {} -> {missions: [{mission: {id, name, description, quantity, dateEnd, missionBeforeID, rarity,
 *                                          iconName, points, categoryID, blackMarket}, quantity, isDone, prizesDescription, missionPrizes}]}
 *         missions.season {} -> {season: {title, bannerURL, description, endTimestamp, maxLevel, maxFreeLevel}, player: {level, hasUnclaimedRewards}}
 *         missions.levels {} -> {levels: [{id, available, claimed}]}
 *         missions.levelReward {level} -> {rewards: [{type, value, card?}], lines: [header, line...]}
 *         missions.claimLevel {level} -> {rewards}          missions.claimAll {} -> {levels, rewards, remaining} (4 levels a call)
 *         missions.stories {} -> {stories: [{id, week, date, isStory, steps: [{id, role, unlocked, done, line, description,
 *                                            quantity, goal, points, secretPicture}]}]}
 *         missions.progressed {since} -> {count, ids}: the missions that progressed after the first `since` progress events
 *         contract.get {} -> {contract: {isOpen, isWelcome, boxOpened, boxCanOpen, cardJokerUsed, cardSize, cardStamps, endsAt,
 *                                        nextContractAt, serverNow, tasks: [{missionID, slot, name, description, progress, goal,
 *                                        isDone, rewardsDescription}]}}
 *         contract.claim {} -> {claim: {isGold}, contract}
 *         dares.state {} -> {enabled, received: [dare], active: dare|null, sent: [dare], owed, owedBy}
 *                          dare = {id, idChallenger, idTarget, idMission, missionLabel, quantityGoal, acceptDeadline, missionDateEnd, status}
 *         dares.accept {id} -> {dare}     dares.decline {id} -> {}     dares.start {target} -> {dare}
 *         dares.playerMissions {player} -> {dareable, reason, missions: [{idMission, quantity}]}
 *         community.followedOnline {} -> {players, hasNext}     community.player {id} -> {player}
 *         cards.collection {} -> {cards: [{id, name, level}], total}   news.get {} -> {mobileBackground1URL}
 * Error ids: 20 level_locked, 21 level_claimed, 30 box_locked, 40 unknown_dare, 41 dare_already_active, 42 not_dareable,
 *            43 unknown_player.
 * Test hooks: ProgressMission(id, amount) adds to the player's progress on a mission, as a fight would;
 * MaxCallsInFlight(name) is the most calls of that name that were being answered at once; SitePagesVisited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Server
    {
        const int ClaimAllBatch = 4, DareAnswerSeconds = 24 * 3600;
        static readonly string[] Seasonal = { "67", "68", "69" };

        readonly Dictionary<int, JsonObject> missions = new Dictionary<int, JsonObject>();
        readonly Dictionary<int, JsonObject> cards = new Dictionary<int, JsonObject>();
        readonly List<int> progressLog = new List<int>();
        readonly HashSet<int> seasonClaimed = new HashSet<int>();
        JsonObject season, contract, community, news;
        JsonArray collection, stories;
        List<JsonObject> dares;
        readonly Dictionary<string, int> callsInFlight = new Dictionary<string, int>(), maxCallsInFlight = new Dictionary<string, int>();
        readonly List<string> sitePages = new List<string>();

        public int MaxCallsInFlight(string call) { lock (gate) return maxCallsInFlight.GetValueOrDefault(call); }
        public List<string> SitePagesVisited { get { lock (gate) return new List<string>(sitePages); } }

        public void ProgressMission(int id, int amount)
        {
            lock (gate)
            {
                missions[id]["progress"] = Math.Min(Goal(missions[id]), Int(missions[id], "progress") + amount);
                progressLog.Add(id);
            }
        }

        // Under the lock: delta is +1 when a batch's calls start being answered, -1 when they are done.
        void CountCalls(IEnumerable<string> names, int delta)
        {
            foreach (string name in names)
            {
                callsInFlight[name] = callsInFlight.GetValueOrDefault(name) + delta;
                maxCallsInFlight[name] = Math.Max(maxCallsInFlight.GetValueOrDefault(name), callsInFlight[name]);
            }
        }

        void SitePage(HttpListenerRequest req, HttpListenerResponse res)
        {
            lock (gate) sitePages.Add(req.Url.PathAndQuery);
            Send(res, 200, "text/html; charset=utf-8", "<!doctype html><html><body><h2>" + WebUtility.HtmlEncode(req.Url.PathAndQuery) + "</h2></body></html>");
        }

        void SeedMissions(JsonObject seed)
        {
            long now = Now;
            foreach (JsonObject m in seed["missions"].AsArray().Select(n => n.DeepClone().AsObject()))
            {
                if (m.Remove("endsInHours", out JsonNode hours)) m["dateEnd"] = now + (long)hours * 3600;
                missions[Int(m, "id")] = m;
            }
            foreach (JsonObject c in seed["cards"].AsArray().Select(n => n.DeepClone().AsObject())) cards[Int(c, "id")] = c;
            collection = seed["collection"].DeepClone().AsArray();
            community = seed["community"].DeepClone().AsObject();
            news = seed["news"].DeepClone().AsObject();
            season = seed["season"].DeepClone().AsObject();
            season["endTimestamp"] = now + (long)season["endsInDays"] * 86400;
            foreach (JsonNode level in season["claimed"].AsArray()) seasonClaimed.Add((int)level);
            stories = seed["stories"].DeepClone().AsArray();
            foreach (JsonObject s in stories.Cast<JsonObject>()) s["date"] = now - (long)s["daysAgo"] * 86400;
            contract = seed["contract"].DeepClone().AsObject();
            contract["endsAt"] = now + (long)contract["endsInHours"] * 3600;
            contract["nextContractAt"] = now + (long)contract["nextInHours"] * 3600;
            contract["boxOpened"] = false;
            dares = seed["dares"].AsArray().Select(n => n.DeepClone().AsObject()).ToList();
            foreach (JsonObject d in dares) d["acceptDeadline"] = now + DareAnswerSeconds;

            handlers["missions.list"] = (player, p) => new JsonObject { ["missions"] = new JsonArray(missions.Values.Select(PlayerMission).ToArray()) };
            handlers["missions.season"] = SeasonInfos;
            handlers["missions.levels"] = Levels;
            handlers["missions.levelReward"] = (player, p) => LevelReward(SeasonLevelParam(p));
            handlers["missions.claimLevel"] = ClaimLevel;
            handlers["missions.claimAll"] = ClaimAll;
            handlers["missions.stories"] = (player, p) => new JsonObject { ["stories"] = new JsonArray(stories.Cast<JsonObject>().Select(Story).ToArray()) };
            handlers["missions.progressed"] = Progressed;
            handlers["contract.get"] = (player, p) => new JsonObject { ["contract"] = Contract() };
            handlers["contract.claim"] = ClaimContract;
            handlers["dares.state"] = DaresState;
            handlers["dares.accept"] = AcceptDare;
            handlers["dares.decline"] = (player, p) => { ReceivedDare(player, p)["status"] = 2; return new JsonObject(); };
            handlers["dares.start"] = StartDare;
            handlers["dares.playerMissions"] = DarePlayerMissions;
            handlers["community.followedOnline"] = (player, p) => new JsonObject
            {
                ["players"] = new JsonArray(players.Keys.Where(id => id != player && Online(id)).Select(id => (JsonNode)Community(id)).ToArray()),
                ["hasNext"] = false
            };
            handlers["community.player"] = (player, p) =>
            {
                int id = (int)Long(p, "id");
                if (!players.ContainsKey(id)) throw new CallError(43, "unknown_player");
                return new JsonObject { ["player"] = Community(id) };
            };
            handlers["cards.collection"] = (player, p) => new JsonObject
            {
                ["cards"] = new JsonArray(collection.Select(id => cards[(int)id].DeepClone()).ToArray()),
                ["total"] = cards.Count
            };
            handlers["news.get"] = (player, p) => new JsonObject { ["mobileBackground1URL"] = Absolute("files/" + Str(news, "mobileBackground1URL")) };
        }

        static int Int(JsonObject o, string key) => o[key] == null ? 0 : (int)o[key];
        static long Long(JsonObject o, string key) => long.TryParse(Str(o, key), out long v) ? v : throw new CallError(1, "invalid_params");
        static int Goal(JsonObject m) => Int(m, "quantity");
        static bool Done(JsonObject m) => Int(m, "progress") >= Goal(m);

        // ---- missions ----

        JsonObject PlayerMission(JsonObject m)
        {
            JsonObject def = new JsonObject();
            foreach (string key in new[] { "id", "name", "description", "quantity", "dateEnd", "missionBeforeID", "rarity", "iconName", "points", "categoryID", "blackMarket" })
                if (m[key] != null) def[key] = m[key].DeepClone();
            List<string> prizes = Prizes(m);
            return new JsonObject
            {
                ["mission"] = def,
                ["quantity"] = Int(m, "progress"),
                ["isDone"] = Done(m),
                ["prizesDescription"] = new JsonArray(prizes.Select(PrizeLine).ToArray()),
                ["missionPrizes"] = new JsonArray(prizes.Select(Reward).ToArray())
            };
        }

        static List<string> Prizes(JsonObject o) => o["prizes"]?.AsArray().Select(n => (string)n).ToList() ?? new List<string>();

        // "clintz:500" -> {type: clintz, value: 500}; "card:7" -> {type: card, value: 1, card: {...}}
        JsonNode Reward(string prize)
        {
            string[] kv = prize.Split(':');
            JsonObject r = new JsonObject { ["type"] = kv[0], ["value"] = kv[0] == "card" ? 1 : int.Parse(kv[1]) };
            if (kv[0] == "card") r["card"] = cards[int.Parse(kv[1])].DeepClone();
            return r;
        }

        JsonNode PrizeLine(string prize)
        {
            string[] kv = prize.Split(':');
            return kv[0] == "card" ? "card:" + kv[1] + " " + Str(cards[int.Parse(kv[1])], "name")
                : "<sprite name=" + kv[0] + "> " + int.Parse(kv[1]).ToString("#,0") + " " + char.ToUpperInvariant(kv[0][0]) + kv[0].Substring(1);
        }

        // ---- season ----

        int SeasonLevel()
        {
            int points = missions.Values.Where(m => Seasonal.Contains(Str(m, "categoryID")) && Done(m)).Sum(m => Int(m, "points"));
            return Math.Min(SeasonMax(), Int(season, "baseLevel") + points);
        }

        int SeasonMax() => season["levels"].AsArray().Count;

        List<int> Claimable() => Enumerable.Range(1, SeasonLevel()).Where(l => !seasonClaimed.Contains(l)).ToList();

        JsonObject SeasonInfos(int player, JsonObject p)
        {
            JsonObject s = new JsonObject
            {
                ["title"] = Str(season, "title"),
                ["bannerURL"] = Absolute("files/" + Str(season, "bannerURL")),
                ["description"] = Str(season, "description"),
                ["endTimestamp"] = (long)season["endTimestamp"],
                ["maxLevel"] = SeasonMax(),
                ["maxFreeLevel"] = Int(season, "maxFreeLevel")
            };
            return new JsonObject { ["season"] = s, ["player"] = new JsonObject { ["level"] = SeasonLevel(), ["hasUnclaimedRewards"] = Claimable().Count > 0 } };
        }

        JsonObject Levels(int player, JsonObject p)
        {
            int level = SeasonLevel();
            return new JsonObject
            {
                ["levels"] = new JsonArray(Enumerable.Range(1, SeasonMax()).Select(l => (JsonNode)new JsonObject
                    { ["id"] = l, ["available"] = l <= level, ["claimed"] = seasonClaimed.Contains(l) }).ToArray())
            };
        }

        int SeasonLevelParam(JsonObject p)
        {
            long level = Long(p, "level");
            if (level < 1 || level > SeasonMax()) throw new CallError(1, "invalid_params");
            return (int)level;
        }

        string LevelPrize(int level) => (string)season["levels"][level - 1];

        JsonObject LevelReward(int level) => new JsonObject
        {
            ["rewards"] = new JsonArray(Reward(LevelPrize(level))),
            ["lines"] = new JsonArray("Season level " + level, PrizeLine(LevelPrize(level)))
        };

        JsonObject ClaimLevel(int player, JsonObject p)
        {
            int level = SeasonLevelParam(p);
            if (level > SeasonLevel()) throw new CallError(20, "level_locked");
            if (!seasonClaimed.Add(level)) throw new CallError(21, "level_claimed");
            return new JsonObject { ["rewards"] = new JsonArray(Reward(LevelPrize(level))) };
        }

        JsonObject ClaimAll(int player, JsonObject p)
        {
            List<int> batch = Claimable().Take(ClaimAllBatch).ToList();
            foreach (int level in batch) seasonClaimed.Add(level);
            return new JsonObject
            {
                ["levels"] = new JsonArray(batch.Select(l => (JsonNode)l).ToArray()),
                ["rewards"] = new JsonArray(batch.Select(l => Reward(LevelPrize(l))).ToArray()),
                ["remaining"] = Claimable().Count
            };
        }

        // A step is open once every step before it is done; a line and a secret picture show once done.
        JsonNode Story(JsonObject s)
        {
            JsonArray steps = new JsonArray();
            bool open = true;
            foreach (JsonObject step in s["steps"].AsArray().Cast<JsonObject>())
            {
                JsonObject m = missions[Int(step, "mission")];
                bool done = Done(m);
                steps.Add(new JsonObject
                {
                    ["id"] = Int(m, "id"),
                    ["role"] = Str(step, "role"),
                    ["unlocked"] = open,
                    ["done"] = done,
                    ["line"] = done ? Str(step, "line") : null,
                    ["description"] = Str(m, "description"),
                    ["quantity"] = Int(m, "progress"),
                    ["goal"] = Goal(m),
                    ["points"] = Int(m, "points"),
                    ["secretPicture"] = done && step["secretPicture"] != null ? Absolute("files/" + Str(step, "secretPicture")) : null
                });
                open &= done;
            }
            return new JsonObject { ["id"] = Int(s, "id"), ["week"] = Str(s, "week"), ["date"] = (long)s["date"], ["isStory"] = (bool)s["isStory"], ["steps"] = steps };
        }

        JsonObject Progressed(int player, JsonObject p)
        {
            int since = (int)Math.Clamp(p["since"] == null ? 0 : Long(p, "since"), 0, progressLog.Count);
            return new JsonObject
            {
                ["count"] = progressLog.Count,
                ["ids"] = new JsonArray(progressLog.Skip(since).Distinct().Select(id => (JsonNode)id).ToArray())
            };
        }

        // ---- contract ----

        JsonObject Contract()
        {
            JsonArray tasks = new JsonArray();
            foreach (JsonObject t in contract["tasks"].AsArray().Cast<JsonObject>())
            {
                JsonObject m = missions[Int(t, "mission")];
                tasks.Add(new JsonObject
                {
                    ["missionID"] = Int(m, "id"),
                    ["slot"] = Str(t, "slot"),
                    ["name"] = Str(m, "name"),
                    ["description"] = Str(m, "description"),
                    ["progress"] = Int(m, "progress"),
                    ["goal"] = Goal(m),
                    ["isDone"] = Done(m),
                    ["rewardsDescription"] = new JsonArray(Prizes(m).Select(PrizeLine).ToArray())
                });
            }
            bool opened = (bool)contract["boxOpened"];
            return new JsonObject
            {
                ["isOpen"] = Now < (long)contract["endsAt"],
                ["isWelcome"] = (bool)contract["isWelcome"],
                ["boxOpened"] = opened,
                ["boxCanOpen"] = !opened && tasks.All(t => (bool)t["isDone"]),
                ["cardJokerUsed"] = (bool)contract["cardJokerUsed"],
                ["cardSize"] = Int(contract, "cardSize"),
                ["cardStamps"] = Int(contract, "cardStamps"),
                ["endsAt"] = (long)contract["endsAt"],
                ["nextContractAt"] = (long)contract["nextContractAt"],
                ["serverNow"] = Now,
                ["tasks"] = tasks
            };
        }

        // Opening the box stamps the loyalty card; the stamp that fills the card makes the box golden.
        JsonObject ClaimContract(int player, JsonObject p)
        {
            if (!(bool)Contract()["boxCanOpen"]) throw new CallError(30, "box_locked");
            contract["boxOpened"] = true;
            contract["cardStamps"] = Int(contract, "cardStamps") + 1;
            return new JsonObject { ["claim"] = new JsonObject { ["isGold"] = Int(contract, "cardStamps") == Int(contract, "cardSize") }, ["contract"] = Contract() };
        }

        // ---- dares and community ----

        bool Online(int id) => community["online"].AsArray().Any(n => (int)n == id);

        JsonObject Community(int id)
        {
            JsonObject data = PlayerData(id);
            data["certified"] = community["certified"].AsArray().Any(n => (int)n == id);
            return data;
        }

        JsonObject Dare(JsonObject d)
        {
            JsonObject m = missions[Int(d, "mission")];
            return new JsonObject
            {
                ["id"] = Int(d, "id"),
                ["idChallenger"] = Int(d, "challenger"),
                ["idTarget"] = Int(d, "target"),
                ["idMission"] = Int(m, "id"),
                ["missionLabel"] = Str(m, "name"),
                ["quantityGoal"] = Goal(m),
                ["acceptDeadline"] = (long)d["acceptDeadline"],
                ["missionDateEnd"] = m["dateEnd"] == null ? 0 : (long)m["dateEnd"],
                ["status"] = Int(d, "status")
            };
        }

        IEnumerable<JsonObject> Live(int player) => dares.Where(d => Int(d, "status") < 2 && (Int(d, "challenger") == player || Int(d, "target") == player));

        JsonObject DaresState(int player, JsonObject p)
        {
            List<JsonObject> received = Live(player).Where(d => Int(d, "target") == player && Int(d, "status") == 0).ToList();
            List<JsonObject> sent = Live(player).Where(d => Int(d, "challenger") == player).ToList();
            JsonObject active = Live(player).FirstOrDefault(d => Int(d, "target") == player && Int(d, "status") == 1);
            return new JsonObject
            {
                ["enabled"] = true,
                ["received"] = new JsonArray(received.Select(d => (JsonNode)Dare(d)).ToArray()),
                ["active"] = active == null ? null : Dare(active),
                ["sent"] = new JsonArray(sent.Select(d => (JsonNode)Dare(d)).ToArray()),
                ["owed"] = received.Count,
                ["owedBy"] = sent.Count(d => Int(d, "status") == 0)
            };
        }

        JsonObject ReceivedDare(int player, JsonObject p)
        {
            long id = Long(p, "id");
            return Live(player).FirstOrDefault(d => Int(d, "id") == id && Int(d, "target") == player && Int(d, "status") == 0)
                ?? throw new CallError(40, "unknown_dare");
        }

        JsonObject AcceptDare(int player, JsonObject p)
        {
            JsonObject dare = ReceivedDare(player, p);
            if (Live(player).Any(d => Int(d, "target") == player && Int(d, "status") == 1)) throw new CallError(41, "dare_already_active");
            dare["status"] = 1;
            return new JsonObject { ["dare"] = Dare(dare) };
        }

        // Why a followed player cannot be dared now ("" when they can).
        string NotDareable(int player, int other)
        {
            if (!players.TryGetValue(other, out JsonObject o) || other == player || o["isFriend"]?.GetValue<bool>() != true) return "not_friend";
            if (!Online(other)) return "offline";
            return Live(player).Any(d => Int(d, "challenger") == other || Int(d, "target") == other) ? "already_dared" : "";
        }

        JsonObject StartDare(int player, JsonObject p)
        {
            int target = (int)Long(p, "target");
            JsonObject mission = missions.Values.FirstOrDefault(m => m["dareable"]?.GetValue<bool>() == true && !Done(m));
            if (NotDareable(player, target) != "" || mission == null) throw new CallError(42, "not_dareable");
            JsonObject dare = new JsonObject
            {
                ["id"] = dares.Max(d => Int(d, "id")) + 1, ["challenger"] = player, ["target"] = target,
                ["mission"] = Int(mission, "id"), ["status"] = 0, ["acceptDeadline"] = Now + DareAnswerSeconds
            };
            dares.Add(dare);
            return new JsonObject { ["dare"] = Dare(dare) };
        }

        JsonObject DarePlayerMissions(int player, JsonObject p)
        {
            int other = (int)Long(p, "player");
            if (!players.ContainsKey(other)) throw new CallError(43, "unknown_player");
            JsonObject progress = community["progress"][other.ToString()]?.AsObject() ?? new JsonObject();
            string reason = NotDareable(player, other);
            return new JsonObject
            {
                ["dareable"] = reason == "",
                ["reason"] = reason,
                ["missions"] = new JsonArray(progress.Select(kv => (JsonNode)new JsonObject { ["idMission"] = int.Parse(kv.Key), ["quantity"] = (int)kv.Value }).ToArray())
            };
        }
    }
}
