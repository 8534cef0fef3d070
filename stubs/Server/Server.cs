// Stand-in for the platform's game server, which can't be had here: a plain HTTP server on this
// machine that answers the library's actions for the one game that game.json beside it describes,
// keeping all else in memory. Serial activation stands for a licence server and always refuses;
// nothing is purchased unless a test's own call marks it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

#pragma warning disable 0649

namespace MelbeTix.Server {
	/// <summary>The game server stand-in, listening on http://127.0.0.1:PORT/.</summary>
	public class GameServer {
		class Player {
			public long Id;
			public string Name, Password, IconUrl, Secret = Guid.NewGuid().ToString("N");
			public int? Language;
			public bool FullVersion;
			public HashSet<long> Friends = new HashSet<long>();
			public HashSet<string> Achievements = new HashSet<string>();
			public HashSet<int> Purchases = new HashSet<int>();
			public JObject Data = new JObject();
		}

		class Score {
			public long Id, UserId;
			public int Value;
			public long Level;
			public string Mode;
			public DateTime Time = DateTime.UtcNow;
		}

		class Refusal : Exception {
			public readonly string Code;

			public Refusal(string code, string message) : base(message) {
				Code = code;
			}
		}

		readonly JObject game = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game.json")));
		readonly List<Player> players;
		readonly List<Score> scores = new List<Score>();
		readonly Dictionary<string, SortedSet<long>> lobbies = new Dictionary<string, SortedSet<long>>();
		readonly HttpListener listener = new HttpListener();
		int lastGameSession;

		/// <summary>The game sessions started and not yet ended.</summary>
		public readonly HashSet<int> OpenGameSessions = new HashSet<int>();

		/// <summary>The fields of the last request.</summary>
		public NameValueCollection LastRequest { get; private set; }

		/// <summary>Starts listening on the loopback port.</summary>
		public GameServer(int port) {
			players = game["users"].ToObject<List<Player>>();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		/// <summary>Runs the server on the port given as the first argument until the program is stopped.</summary>
		public static void Main(string[] args) {
			new GameServer(int.Parse(args[0]));
			Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + args[0] + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>Marks an item purchased by the user: only a test calls this.</summary>
		public void MarkPurchased(long userId, int itemId) {
			Find(userId).Purchases.Add(itemId);
		}

		/// <summary>Marks the full version purchased by the user: only a test calls this.</summary>
		public void MarkFullVersionPurchased(long userId) {
			Find(userId).FullVersion = true;
		}

		void Serve() {
			while (true) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch (Exception) {
					return;
				}
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				byte[] reply = Encoding.UTF8.GetBytes(Handle(context.Request.Url.AbsolutePath.TrimStart('/'), HttpUtility.ParseQueryString(body)).ToString());
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(reply, 0, reply.Length);
				context.Response.Close();
			}
		}

		JObject Handle(string action, NameValueCollection fields) {
			LastRequest = fields;
			try {
				if (fields["_api_key"] != (string) game["apiKey"]) {
					throw new Refusal("INVALID_API_KEY", "The API key is not the game's.");
				}
				if (fields["_sig"] != Signature(action, fields)) {
					throw new Refusal("INVALID_SIGNATURE", "The signature does not match the request.");
				}
				return new JObject { { "success", true }, { "errorCode", "" }, { "result", Act(action, fields, Holder(fields["_user_id"], fields["_user_secret"])) } };
			} catch (Exception e) {
				Refusal refusal = e as Refusal;
				return new JObject { { "success", false }, { "errorCode", refusal != null ? refusal.Code : "BAD_REQUEST" }, { "errorMessage", e.Message } };
			}
		}

		string Signature(string action, NameValueCollection fields) {
			StringBuilder text = new StringBuilder(action);
			foreach (string key in fields.AllKeys.Where(k => k != "_sig").OrderBy(k => k, StringComparer.Ordinal)) {
				text.Append(key).Append(fields[key]);
			}
			text.Append((string) game["secret"]);
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
			return Convert.ToBase64String(hash).Replace('+', '-').Replace('/', '_').Replace('=', ' ').Trim();
		}

		JToken Act(string action, NameValueCollection f, Player caller) {
			switch (action) {
			case "systemSetting/initSolraLio.do":
				return Start(Holder(f["userId"], f["userSecret"]));
			case "systemSetting/login.do":
				return Start(players.Find(p => p.Name == f["userName"] && p.Password == f["password"])
					?? throw new Refusal("INVALID_LOGIN", "Wrong user name or password."));
			case "log/createGameSession.do":
				OpenGameSessions.Add(++lastGameSession);
				return lastGameSession;
			case "log/endGameSession.do":
				if (!OpenGameSessions.Remove(int.Parse(f["id"]))) {
					throw new Refusal("UNKNOWN_SESSION", "No such game session.");
				}
				return null;
			case "systemSetting/activateSerialNumber.do":
			case "systemSetting/resendSerialNumber.do":
				throw new Refusal("LICENSE_REFUSED", "The licence server refuses every serial number.");
			}
			Player me = caller ?? throw new Refusal("NOT_LOGGED_IN", "This action needs a signed-in user.");
			switch (action) {
			case "friend/getFriends.do":
				return Users(me.Friends.Select(Find));
			case "friend/getFollowers.do":
				return Users(players.Where(p => p.Friends.Contains(me.Id)));
			case "friend/isFriend.do":
				return me.Friends.Contains(Number(f["targetUserId"]));
			case "friend/makeFriend.do":
				me.Friends.Add(Find(Number(f["targetUserId"])).Id);
				return null;
			case "user/setLanguage.do":
				me.Language = int.Parse(f["language"]);
				return null;
			case "game/saveScore.do":
				Score entry = new Score { Id = scores.Count + 1, UserId = me.Id, Value = int.Parse(f["score"]), Level = Number(f["level"] ?? "0"), Mode = f["mode"] };
				scores.Add(entry);
				return entry.Id;
			case "game/updateScore.do":
				(scores.Find(s => s.Id == Number(f["gamerId"]) && s.UserId == me.Id) ?? throw new Refusal("UNKNOWN_SCORE", "No such score entry of the caller.")).Value = int.Parse(f["score"]);
				return null;
			case "game/setAchievement.do":
				if (!game["achievements"].Any(a => (string) a["name"] == f["achievementName"])) {
					throw new Refusal("UNKNOWN_ACHIEVEMENT", "The game has no such achievement.");
				}
				me.Achievements.Add(f["achievementName"]);
				return null;
			case "game/getTopUsers.do":
				return new JArray(Ranking(f).Take(int.Parse(f["records"])).Select((s, i) => new JObject { { "user", Public(Find(s.UserId)) }, { "score", s.Value }, { "rank", i + 1 } }));
			case "game/getUserRank.do":
				List<Score> ranking = Ranking(f);
				return new JArray(ranking.FindIndex(s => s.UserId == me.Id) + 1, ranking.Count);
			case "inventory/isPurchased.do":
				return me.Purchases.Contains(int.Parse(f["itemId"]));
			case "inventory/getGameItems.do":
				return Items(me);
			case "game/updateUserData.do":
				foreach (string key in f.AllKeys.Where(k => !k.StartsWith("_"))) {
					me.Data[key] = f[key];
				}
				return null;
			case "chat/joinGameChat.do":
				return Join("game/" + f["lobbyKey"], me.Id);
			case "chat/joinChannel.do":
				return Join("group/" + Number(f["ownerId"]), Number(f["member"]));
			case "chat/removeUser.do":
				SortedSet<long> lobby = Lobby("game/" + f["lobbyKey"]);
				lobby.Remove(Number(f["userId"]));
				return new JArray(lobby);
			}
			throw new Refusal("UNKNOWN_ACTION", "No such action: " + action);
		}

		JObject Start(Player user) {
			JObject result = new JObject {
				{ "setting", game["setting"] }, { "game", game["game"] }, { "gameUrl", game["gameUrl"] },
				{ "achievements", new JArray(game["achievements"].Select(a => With(a, "achieved", user != null && user.Achievements.Contains((string) a["name"])))) },
				{ "items", Items(user) }, { "purchasedFullVersion", user != null && user.FullVersion },
				{ "sessionSecret", Guid.NewGuid().ToString("N") }
			};
			if (user != null) {
				result["user"] = new JObject { { "id", user.Id }, { "name", user.Name }, { "secret", user.Secret }, { "iconUrl", user.IconUrl } };
				result["friends"] = Users(user.Friends.Select(Find));
				if (user.Language != null) {
					result["language"] = user.Language;
				}
				result["userData"] = user.Data;
			}
			return result;
		}

		// Each user's best entry of the level and mode sent, in the time span, best first.
		List<Score> Ranking(NameValueCollection f) {
			DateTime since = f["timeSpan"] == "WEEKLY" ? DateTime.UtcNow.AddDays(-7) : DateTime.MinValue;
			return scores.Where(s => (f["level"] == null || s.Level == Number(f["level"])) && (f["mode"] == null || s.Mode == f["mode"]) && s.Time >= since)
				.GroupBy(s => s.UserId).Select(g => g.OrderByDescending(s => s.Value).First())
				.OrderByDescending(s => s.Value).ToList();
		}

		JArray Items(Player user) {
			return new JArray(game["items"].Select(i => With(i, "purchased", user != null && user.Purchases.Contains((int) i["id"]))));
		}

		JArray Join(string key, long userId) {
			SortedSet<long> lobby = Lobby(key);
			lobby.Add(userId);
			return new JArray(lobby);
		}

		SortedSet<long> Lobby(string key) {
			if (!lobbies.ContainsKey(key)) {
				lobbies[key] = new SortedSet<long>();
			}
			return lobbies[key];
		}

		// The user with that id and secret, or null.
		Player Holder(string id, string secret) {
			return players.Find(p => p.Id.ToString() == id && p.Secret == secret);
		}

		Player Find(long id) {
			return players.Find(p => p.Id == id) ?? throw new Refusal("UNKNOWN_USER", "No such user.");
		}

		static JArray Users(IEnumerable<Player> users) {
			return new JArray(users.Select(Public));
		}

		static JObject Public(Player user) {
			return new JObject { { "id", user.Id }, { "name", user.Name }, { "iconUrl", user.IconUrl } };
		}

		static JObject With(JToken token, string name, bool value) {
			JObject copy = (JObject) token.DeepClone();
			copy[name] = value;
			return copy;
		}

		// An id as the library sends it.
		static long Number(string text) {
			return long.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
