using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using UnityEngine;
using Jayrock.Json.Conversion;
using Jayrock.Json;

#pragma warning disable 0219

namespace MelbeTix {

	// Friends are stored in the List: SolraLio.User.Friends
	
	public class AES {
		/// <summary>
		/// Key bytes passed to every CreateEncryptor and CreateDecryptor call in this class, so
		/// Encrypt and Decrypt only round-trip when both use this same array.
		/// </summary>
		static byte[] Pass_Phrase = {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
				0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};

		/// <summary>
		/// Initialization vector used for every call, so equal plaintexts always give equal
		/// ciphertexts.
		/// </summary>
		static byte[] Init_Vector = {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
				0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};

		private AES() {}

		/// <summary>
		/// Turns a string into UTF-8 bytes, encrypts them with Rijndael in CFB mode, and returns
		/// Base64 text that Decrypt can reverse; SolraLio stores this output in PlayerPrefs.
		/// </summary>
		public static string Encrypt(string plainText) {
			byte[] clearText = Encoding.UTF8.GetBytes(plainText);    
			RijndaelManaged rijndael = new RijndaelManaged();
			rijndael.Mode = CipherMode.CFB;

			ICryptoTransform crypt = rijndael.CreateEncryptor(Pass_Phrase, Init_Vector);

			MemoryStream ms = new MemoryStream();
			CryptoStream encStream = new CryptoStream(ms, crypt, 
					CryptoStreamMode.Write);
			encStream.Write(clearText, 0, clearText.Length);
			// FlushFinalBlock writes the last partial block into the stream; reading ms before
			// this would drop the tail of the ciphertext.
			encStream.FlushFinalBlock();

			byte[] cipherText = ms.ToArray();
			ms.Close();
			encStream.Close();

			return Convert.ToBase64String(cipherText);
		}

		/// <summary>
		/// Reverses Encrypt: Base64 to bytes, decrypts, then decodes UTF-8. Any failure, such as
		/// text that is not Base64, is logged as a warning and returns null, which OfflineLogin
		/// treats as no saved data.
		/// </summary>
		public static string Decrypt(string cipherText) {
			try
			{
				byte[] cipherBytes = Convert.FromBase64String(cipherText);
				RijndaelManaged rijndael = new RijndaelManaged();
				rijndael.Mode = CipherMode.CFB;

				ICryptoTransform crypt = rijndael.CreateDecryptor(Pass_Phrase, Init_Vector);
				MemoryStream ms = new MemoryStream(cipherBytes);
				CryptoStream decStream = new CryptoStream(ms, crypt, 
						CryptoStreamMode.Read);

				// Plaintext is never longer than the ciphertext, so a buffer of the ciphertext's
				// length is large enough; decryptedCount trims it to the bytes actually produced.
				byte[] plainText = new byte[cipherBytes.Length];
				int decryptedCount = decStream.Read(plainText, 0, plainText.Length);
				ms.Close();
				decStream.Close();

				return Encoding.UTF8.GetString(plainText, 0, decryptedCount);
			} catch (Exception e) {
				Debug.LogWarning("Failed to decrypt");
				return null;
			}
		}
	}
}
		
namespace MelbeTix {
// Chat is only supported by web version right now
public class ChatManager {
	/// <summary>
	/// Passes -1, which JoinGameChat turns into lobby key 0.
	/// </summary>
	public static WWW JoinChat() {
		return JoinGameChat(-1);
	}
	
	public static WWW JoinGameChat(int lobbyKey) {
		int key = lobbyKey;
		// Any key below 1 is sent as 0; for example, -1 and 0 both become 0.
		if (key < 1) key = 0;
		MuseRequest req = new MuseRequest("chat/joinGameChat.do");
		req.AddField("lobbyKey", key);
		req.AddField("channelId", SolraLio.Game.ChannelId);
		req.AddField("app", SolraLio.Game.Title);
		return req.Send();
	}
	
	/// <summary>
	/// A positive ownerId joins that owner's group channel for the logged-in user. Otherwise it
	/// sends the same request as JoinGameChat(0).
	/// </summary>
	public static WWW JoinChannel(long ownerId, long loginedUserId) {
		if (ownerId > 0) {
			MuseRequest req = new MuseRequest("chat/joinChannel.do");
			req.AddField("ownerId", ownerId);
			req.AddField("member", loginedUserId);
			req.AddField("app", SolraLio.Game.Title);
			req.AddField("type", "Group");
			return req.Send();
		} else {
			MuseRequest req = new MuseRequest("chat/joinGameChat.do");
			req.AddField("lobbyKey", 0);
			req.AddField("channelId", SolraLio.Game.ChannelId);
			req.AddField("app", SolraLio.Game.Title);
			return req.Send();		
		}
	}
	
	/// <summary>
	/// Builds and sends the chat removeUser request and returns the WWW without waiting for it.
	/// </summary>
	public static WWW RemoveUser(long userId, int lobbyKey) {
		MuseRequest req = new MuseRequest("chat/removeUser.do");
		req.AddField("userId", userId);
		req.AddField("lobbyKey", lobbyKey);
		req.AddField("socialNetwork", SolraLio.SystemSetting.SocialNetwork);
		return req.Send();
	}
	
	/// <summary>
	/// Event.current is only set while Unity processes GUI events, so call this from OnGUI.
	/// </summary>
	public static void FocusInputBoxIfEnter() {
		if (Event.current.type == EventType.KeyDown) {
			if (Event.current.keyCode == KeyCode.Return) {
				// Calls a JavaScript function in the page that hosts the web player; this has an
				// effect only in a browser build.
				Application.ExternalCall("mesa.chat.Client.focusInputBox");
				// Marks the Return key event as used, so later GUI code in the same pass does not
				// handle it again.
				Event.current.Use();
			}
		}
	}
}
}

namespace MelbeTix {

/// <summary>
/// Holds the parsed server reply: a success flag, an error code and message, and the result payload
/// kept as raw text for the GetResultAs methods to convert.
/// </summary>
public class MuseResponse {
	string result = null;
	
	string errorMessage = null;
	
	bool success = false;
	
	string errorCode = null;

	public string Result {
		set { result = value; }
		get { return result; }
	}

	public string ErrorMessage {
		set { errorMessage = value; }
		get { return errorMessage; }
	}

	public bool Success {
		set { success = value; }
		get { return success; }
	}

	public string ErrorCode {
		set { errorCode = value; }
		get { return errorCode; }
	}
	
	/// <summary>
	/// Each GetResultAs method parses the stored text again and throws if it is null or in the
	/// wrong format; they parse with the current thread culture, which SolraLio.Initialize sets to
	/// en-US.
	/// </summary>
	public int GetResultAsInteger() {
		return int.Parse(result);
	}
	
	public bool GetResultAsBoolean() {
		return bool.Parse(result);
	}
	
	public long GetResultAsLong() {
		return long.Parse(result);
	}
	
	/// <summary>
	/// Re-imports the result text as JSON; this works only when the payload was a JSON object.
	/// </summary>
	public IDictionary getResultAsDictionary() {
		return (IDictionary) JsonConvert.Import(result);
	}
	
	public JsonArray getResultAsArray() {
		return (JsonArray) JsonConvert.Import(result);
	}
	
	/// <summary>
	/// Reads a JSON envelope. errorCode and success must be present or the lookup or bool.Parse
	/// throws, which is logged and gives null. errorMessage and result are optional, and a nested
	/// result is kept as its text form.
	/// </summary>
	public static MuseResponse Parse(string result) {
		try {
			IDictionary dict = (IDictionary) JsonConvert.Import(result);

			MuseResponse res = new MuseResponse();
			res.errorCode = dict["errorCode"].ToString();
			if (dict["errorMessage"] != null) {
				res.errorMessage = dict["errorMessage"].ToString();
			}
			res.success = bool.Parse(dict["success"].ToString());
			if (dict["result"] != null) {
				res.result = dict["result"].ToString();
			}
			return res;
		} catch (Exception oops) {
			Debug.LogError("Unable to convert to JSON object, " + oops.Message);
			return null;
		}
	}
	
	/// <summary>
	/// Returns null for a transport error as well as for a body that fails to parse. The handlers
	/// in SolraLio that do not check for null, such as TrackGameStartHandler, must not get this
	/// null.
	/// </summary>
	public static MuseResponse Handle(WWW executedWWW) {
		if (executedWWW.error != null) {
			Debug.LogError("Error occurred at: " + executedWWW.url + ", error = " + executedWWW.error);
			return null;			
		}
		return Parse(executedWWW.data);
	}

}

}

namespace MelbeTix {
	/// <summary>
	/// Static client state and API calls. Initialize must run before any MuseRequest is built,
	/// because the request constructor reads ApiKey, SessionSecret and User, and getForm reads
	/// Secret. Each call builds a request and returns a WWW, and the matching Handler reads the
	/// MuseResponse to fill in the static fields.
	/// </summary>
	public class SolraLio {
		
		/// <summary>
		/// PlayerPrefs keys where the user's id and secret are saved after a successful initialize
		/// or login when saveSession is on.
		/// </summary>
		private static string MUSEUSER_ID = "muse_user_id";
		private static string MUSEUSER_SECRET = "muse_user_secret";
		
		public static MuseUser User {
			get {return user;}
		}
		
		public static Game Game {
			get {return game;}
		}
		
		public static SystemSetting SystemSetting {
			get {return systemSetting;}
		}
		
		public static UserSetting UserSetting {
			get {return userSetting;}
		}
		
		public static Achievement[] Achievements {
			get {return achievements;}
		}
		
		public static UserData UserData {
			get {return userData;}
		}
		
		private static bool saveSession = true;
		
		private static bool allowOfflineLogin = true;
		/// <summary>
		/// PlayerPrefs key holding the encrypted result of the last successful InitializeHandler
		/// call, replayed by OfflineLogin.
		/// </summary>
		private static string SAVED_GAME_INFO = "saved_game_info";

		private static MuseUser user = null;
		
		private static Game game = null;
		
		private static SystemSetting systemSetting = new SystemSetting();
		
		private static UserSetting userSetting = new UserSetting();
		
		private static Achievement[] achievements;
		
		private static UserData userData = null;
		
		/// <summary>
		/// Server id of the open game session; 0 means no session is open, so TrackGameEnd does
		/// nothing.
		/// </summary>
		private static int currentGameSessionId = 0;
		
		/// <summary>
		/// Prefix joined directly to every action path, as in BasePath + "log/endGameSession.do",
		/// so it must end with its own separator. If it stays null, requests go to the bare action
		/// path.
		/// </summary>
		private static string basePath = null;
		
		private static string specifiedWebUrl = null;
		
		private static string apiKey = null;
		
		private static string secret = null;
		
		/// <summary>
		/// Set from the initialize or login result, and sent by every later MuseRequest as
		/// _session_secret.
		/// </summary>
		private static string sessionSecret = null;
		
		public static string BasePath {
			get { return basePath; }
		}
		
		public static string ApiKey {
			get { return apiKey; }
		}
		
		public static string Secret {
			get { return secret; }
		}
		
		public static bool SaveSession {
			get { return saveSession; }
			set { saveSession = value; }
		}
		
		public static string SpecifiedWebUrl {
			get { return specifiedWebUrl; }
			set { specifiedWebUrl = value; }
		}
		
		public static bool AllowOfflineLogin {
			get { return allowOfflineLogin; }
			set { allowOfflineLogin = value; }
		}
		
		public static string SessionSecret {
			get { return sessionSecret; }
		}
		
		/// <summary>
		/// A URL set by the caller takes precedence over the one the server sent with the game; the
		/// result is null before initialization when neither is set.
		/// </summary>
		public static string getGameUrl() {
			if (specifiedWebUrl != null) {
				return specifiedWebUrl;
			} else if (game != null) {
				return game.WebUrl;
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Stores the key and secret used to sign requests, works out basePath, then sends the init
		/// request. Pass the finished WWW to MuseResponse.Handle and the result to
		/// InitializeHandler.
		/// </summary>
		public static WWW Initialize(string _apiKey, string _secret) {
			apiKey = _apiKey;
			secret = _secret;
			
			// Fixes number formatting on this thread, so float and double ToString and Parse use
			// '.' as the decimal mark.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
					Application.platform == RuntimePlatform.OSXWebPlayer) {
				// Base path is the page URL up to "userlib/"; for example "X/userlib/Y" gives
				// "X/". If the marker is absent, basePath keeps its previous value.
				int p = Application.absoluteURL.IndexOf("userlib/");
				if (p >= 0) {
					basePath = Application.absoluteURL.Substring(0, p).Trim();
					Debug.Log("web player, load basepath from url = " + basePath);
				}
			} else {
				try {
   					// Standalone builds read the first line of basePath.txt beside the data
   					// folder. A missing file is only logged and basePath is left as it was.
   					StreamReader sr = new StreamReader (Application.dataPath + "/basePath.txt");
					basePath = sr.ReadLine();
					sr.Close();
					Debug.Log("standalone, load basepath from file = " + basePath);
				} catch (Exception e) {
					Debug.Log(e);
				}
			}
			
			MuseRequest req = new MuseRequest("systemSetting/initSolraLio.do");
			if (Application.platform == RuntimePlatform.WindowsWebPlayer || 
					Application.platform == RuntimePlatform.OSXWebPlayer) {
				req.AddField("webPlayer", "true");
			} else {
				// Saved credentials are sent only outside the web player, and only when session
				// saving is on and both keys exist.
				if ((saveSession && PlayerPrefs.HasKey(MUSEUSER_ID)
						&& PlayerPrefs.HasKey(MUSEUSER_SECRET))) {
					req.AddField("userId", PlayerPrefs.GetString(MUSEUSER_ID));
					req.AddField("userSecret", PlayerPrefs.GetString(MUSEUSER_SECRET));
				}
			}
			return req.Send();
		}
		
		/// <summary>
		/// Applies a successful result to the static state section by section. An exception partway
		/// through is logged and returns false, but sections already assigned stay set. On failure
		/// or when Success is false, nothing is saved.
		/// </summary>
		public static bool InitializeHandler(MuseResponse response) {
			try {
				if (response.Success) {
					// Caches the raw result text so OfflineLogin can later rebuild the same state
					// without the server.
					if (allowOfflineLogin) {
						PlayerPrefs.SetString(SAVED_GAME_INFO, AES.Encrypt(response.Result));
					}
					IDictionary result = response.getResultAsDictionary();
					// SystemSetting.Parse throws if socialNetwork or servers is missing, which
					// lands in the catch below.
					if (result["setting"] != null) {
						systemSetting = SystemSetting.Parse(result["setting"].ToString());
					}
					if (result["user"] != null) {
						user = (MuseUser) JsonConvert.Import(typeof(MuseUser), result["user"].ToString());
						if (saveSession) {
							PlayerPrefs.SetString(MUSEUSER_ID, user.Id.ToString());
							PlayerPrefs.SetString(MUSEUSER_SECRET, user.Secret);
						}
						if (result["friends"] != null) {
							JsonArray friends = (JsonArray) JsonConvert.Import(result["friends"].ToString());
							foreach (object obj in friends) {
								MuseUser friend = (MuseUser) JsonConvert.Import(typeof(MuseUser), obj.ToString());
								user.Friends.Add(friend);
							}
						}
						if (result["language"] != null) {
							// The language arrives as a number; values outside CommonLanguage are
							// ignored and the previous setting is kept.
							CommonLanguage usrLanguage = (CommonLanguage)Convert.ToByte(result["language"]);
							if (System.Enum.IsDefined(typeof(CommonLanguage), usrLanguage)) {
								userSetting.Language = usrLanguage;
							}
						}
					}
					if (result["game"] != null) {
						game = (Game) JsonConvert.Import(typeof(Game), result["game"].ToString());
						// A game section must come with gameUrl, otherwise ToString on the missing
						// value throws and initialization reports failure.
						game.WebUrl = result["gameUrl"].ToString();
						if (result["achievements"] != null) {
							achievements = Achievement.ParseAchievements(result["achievements"].ToString());
						}
						if (result["items"] != null) {
							JsonArray items = (JsonArray) JsonConvert.Import(result["items"].ToString());
							// Items are rebuilt in server order into a new array, replacing any
							// list from an earlier call.
							game.Items = new MuseItem[items.Count];
							int i = 0;
							foreach (object obj in items) {
								MuseItem item = (MuseItem) JsonConvert.Import(typeof(MuseItem), obj.ToString());
								game.Items[i++] = item;
							}
						}
						if (result["purchasedFullVersion"] != null) {
							game.FullVersionPurchased = bool.Parse(result["purchasedFullVersion"].ToString());
						}
					}
					if (result["userData"] != null) {
						userData = new UserData((IDictionary) JsonConvert
							.Import(result["userData"].ToString()));
					}
					if (result["sessionSecret"] != null) {
						sessionSecret = result["sessionSecret"].ToString();
					}
					return true;
				} else {
					Debug.LogError("Initialization failed because: " + response.ErrorMessage);
				}
			} catch (Exception oops) {
				// Exceptions from any section, including casts of unexpected JSON shapes, end here
				// and give false.
				Debug.LogError("Parsing error: " + oops.Message);
			}
			return false;
		}
		
		/// <summary>
		/// Sends the user name and password as form fields signed like every other request; the
		/// reply is read by LoginHandler.
		/// </summary>
		public static WWW Login(string userName, string password) {
			MuseRequest req = new MuseRequest("systemSetting/login.do");
			req.AddField("userName", userName);
			req.AddField("password", password);
			return req.Send();
		}
		
		/// <summary>
		/// A login reply carries the same sections as the init reply, so it is applied the same
		/// way.
		/// </summary>
		public static bool LoginHandler(MuseResponse response) {
			return InitializeHandler(response);
		}
		
		/// <summary>
		/// Decrypts the cached result of the last successful initialize or login and feeds it to
		/// LoginHandler as if the server had answered successfully. Returns false when offline
		/// login is off or decryption fails.
		/// </summary>
		public static bool OfflineLogin() {
			if (allowOfflineLogin) {
				string cipherSaveGameInfo = PlayerPrefs.GetString(SAVED_GAME_INFO);
				if (cipherSaveGameInfo != null) {
					string saveGameInfo = AES.Decrypt(cipherSaveGameInfo);
					if (saveGameInfo != null) {
						MuseResponse res = new MuseResponse();
						res.Success = true;
						res.Result = saveGameInfo;
						return LoginHandler(res);
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// After this, new MuseRequests carry no _user_id or _user_secret, and the friend calls
		/// return null.
		/// </summary>
		public static void NullUser() {
			if (user != null) {
				user = null;
			}
		}

		/// <summary>
		/// Sends mode, the level only when positive, and hardware details from SystemInfo.
		/// TrackGameStartHandler stores the returned session id for TrackGameEnd.
		/// </summary>
		public static WWW TrackGameStart(string mode, int level) {
			MuseRequest req = new MuseRequest("log/createGameSession.do");
			req.AddField("gameName", Game.Title);
			req.AddField("mode", mode);			
			if (level > 0) {
				req.AddField("level", level);	
			}
			
			req.AddField("cpuCount", SystemInfo.processorCount);
			req.AddField("cpuName", SystemInfo.processorType);
			req.AddField("memory", SystemInfo.systemMemorySize);
			req.AddField("gpuDeviceVersion", SystemInfo.graphicsDeviceVersion);
			req.AddField("gpuName", SystemInfo.graphicsDeviceName);
			req.AddField("gpuShaderLevel", SystemInfo.graphicsShaderLevel);
			req.AddField("supportsImageFx", SystemInfo.supportsImageEffects.ToString());
			req.AddField("supportsShadows", SystemInfo.supportsShadows.ToString());
		
			return req.Send();
		}
		
		/// <summary>
		/// response must be non-null. The result must parse as an int; a parse failure throws here.
		/// </summary>
		public static void TrackGameStartHandler(MuseResponse response) {
			if (response.Success) {
				currentGameSessionId = response.GetResultAsInteger();
			}
		}
		
		/// <summary>
		/// Sends the end request without waiting for its reply and clears the id at once, so a
		/// second call sends nothing.
		/// </summary>
		public static void TrackGameEnd() {
			if (currentGameSessionId > 0) {
				MuseRequest req = new MuseRequest("log/endGameSession.do");
				req.AddField("id", currentGameSessionId);
				req.Send();
				currentGameSessionId = 0;
			}
		}

		/// <summary>
		/// Sends the serial code and one password. The overload below sends two password fields
		/// instead; both add this machine's MAC address.
		/// </summary>
		public static WWW ActivateSerialCode(string code, string userName, string password) {
			MuseRequest req = new MuseRequest("systemSetting/activateSerialNumber.do");
			req.AddField("serialCode", code);
			req.AddField("userName", userName);
			req.AddField("password", password);
			req.AddField("macAddress", Utils.GetMacAddress());
			return req.Send();
		}
		public static WWW ActivateSerialCode(string code, string userName, string password1, string password2) {
			MuseRequest req = new MuseRequest("systemSetting/activateSerialNumber.do");
			req.AddField("serialCode", code);
			req.AddField("userName", userName);
			req.AddField("password1", password1);
			req.AddField("password2", password2);
			req.AddField("macAddress", Utils.GetMacAddress());
			return req.Send();
		}

		public static WWW ResendSerialNumber(string email) {
			MuseRequest req = new MuseRequest("systemSetting/resendSerialNumber.do");
			req.AddField("email", email);
			return req.Send();		
		}
		
		/// <summary>
		/// Both this call and its handler return null when no user is logged in or the response
		/// failed.
		/// </summary>
		public static WWW GetFriends() {
			if (User != null) {
				MuseRequest req = new MuseRequest("friend/getFriends.do");
				return req.Send();
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Each array element must be a JSON object, or the foreach cast throws. Entries that
		/// import as null are skipped, and an empty array gives an empty list.
		/// </summary>
		public static ArrayList GetFriendsHandler(MuseResponse response) {
			if (response != null && response.Success) {
				ArrayList user_list = new ArrayList();
				JsonArray ary = response.getResultAsArray();
				foreach (JsonObject aFriend in ary) {
					MuseUser friend = JsonConvert.Import(typeof(MuseUser), aFriend.ToString()) as MuseUser;
					if (friend != null) {
						user_list.Add(friend);
					}
				}
				return user_list;
			}
			return null;
		}
		
		
		public static WWW GetFollowers() {
			if (User != null) {
				MuseRequest req = new MuseRequest("friend/getFollowers.do");
				return req.Send();
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Followers come back in the same shape as friends, so the same parsing applies.
		/// </summary>
		public static ArrayList GetFollowersHandler(MuseResponse response) {
			return GetFriendsHandler(response);
		}

		public static WWW IsFriend(long targetUserId) {
			if (User != null) {
				MuseRequest req = new MuseRequest("friend/isFriend.do");
				req.AddField("targetUserId", targetUserId);
				return req.Send();
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// A null or failed response reads as false rather than as an error.
		/// </summary>
		public static bool IsFriendHandler(MuseResponse response) {
			if (response != null && response.Success) {
				return response.GetResultAsBoolean();
			}
			return false;
		}
		
		public static WWW MakeFriend(long targetUserId) {
			if (User != null) {
				MuseRequest req = new MuseRequest("friend/makeFriend.do");
				req.AddField("targetUserId", targetUserId);
				return req.Send();
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Reports only whether the server accepted the request; the local User.Friends list is not
		/// changed.
		/// </summary>
		public static bool MakeFriendHandler(MuseResponse response) {
			if (response != null && response.Success) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Updates the local setting before the request is sent and does not wait for the reply, so
		/// the local value changes even if the server rejects it.
		/// </summary>
		public static void SetLanguage(CommonLanguage language) {
			if (User != null) {
				userSetting.Language = language;
				MuseRequest req = new MuseRequest("user/setLanguage.do");
				req.AddField("language", (byte)language);
				req.Send();
			} else {
				Debug.Log("SolraLio.User is null.  Action aborted.");
			}
		}
	}

	/// <summary>
	/// An item in the game's catalogue. Id, Name and Description have private setters, and only
	/// Purchased can be changed by other code.
	/// </summary>
	public class MuseItem {
		
		private int id;
		private string name;
		private string description;
		private bool purchased;
		
		public MuseItem() {
		}
		
		public int Id {
			private set { id = value; }
			get { return id; }
		}
		
		public string Name {
			private set { name = value; }
			get { return name; }			
		}

		public string Description {
			private set { description = value; }
			get { return description; }			
		}
		
		public bool Purchased {
			set { purchased = value; }
			get { return purchased; }
		}
		
	}

}

namespace MelbeTix {
	/// <summary>
	/// A player record filled from JSON. The same type is used for the logged-in user and for each
	/// friend.
	/// </summary>
	public class MuseUser {
		
		/// <summary>
		/// -1 marks a user whose id has not been set.
		/// </summary>
		private long id = -1;
		
		private string name = "";
		
		private string secret;

		private string iconUrl = "";
		
		/// <summary>
		/// Holds MuseUser objects; ToString casts each entry to MuseUser, so other types would
		/// throw there.
		/// </summary>
		private ArrayList friends = new ArrayList();

		private float score;
		
		private int rank;

		public MuseUser() {
		}

		public long Id {
			set { id = value; }
			get { return id; }
		}
		
		public string Name {
			set { name = value; }
			get { return name; }
		}
		
		public string Secret {
			set { secret = value; }
			get { return secret; }
		}

		public string IconUrl {
			set { iconUrl = value; }
			get { return iconUrl; }
		}
		
		public ArrayList Friends {
			set { friends = value; }
			get { return friends; }
		}
		
		public float Score {
			set { score = value; }
			get { return score; }			
		}
		
		public int Rank {
			set { rank = value; }
			get { return rank; }
		}
		
		/// <summary>
		/// Lists each friend only by id and name, so friends of friends are not printed.
		/// </summary>
		public override string ToString() {
			string ret = "id=" + id + ",name=" + name + ",icon=" + iconUrl
					+ ",friends=[";
			foreach (MuseUser f in friends) {
				ret = ret + "(" + f.id + "," + f.name + "),";
			}
			ret = ret + "]";
			return ret;
		}
	}
}

namespace MelbeTix {

	/// <summary>
	/// Builds a signed form post. The constructor adds the API key, plus the session and user
	/// credentials when present, and getForm signs all text fields together with SolraLio.Secret.
	/// </summary>
	public class MuseRequest {	
		
		private string url;
		/// <summary>
		/// Ordinal sorting fixes the order in which keys enter the signature, so the same
		/// parameters always give the same string regardless of culture.
		/// </summary>
		private SortedList parameters = new SortedList(StringComparer.Ordinal);
		
		/// <summary>
		/// Reads SolraLio's state only here, so a request built before login carries no user fields
		/// even if it is sent after login.
		/// </summary>
		public MuseRequest(string action) {
			parameters.Add("_api_key", SolraLio.ApiKey);
			if (SolraLio.SessionSecret != null) {
				parameters.Add("_session_secret", SolraLio.SessionSecret);
			}
			if (SolraLio.User != null) {
				parameters.Add("_user_id", SolraLio.User.Id);
				parameters.Add("_user_secret", SolraLio.User.Secret);
			}
			this.url = action;
		}
		
		/// <summary>
		/// SortedList.Add throws on a repeated key; use Accumulate to build a list under one key. A
		/// null value throws later, when getForm calls ToString.
		/// </summary>
		public void AddField(string key, string value) {
			parameters.Add(key, value);
		}
		
		public void AddField(string key, int value) {
			AddField(key, value.ToString());
		}
		
		/// <summary>Adds a long field, such as a user id, with all its digits.</summary>
		public void AddField(string key, long value) {
			AddField(key, value.ToString());
		}
		
		/// <summary>
		/// Written with the current culture, which Initialize sets to en-US, so 1.5 is sent as
		/// "1.5".
		/// </summary>
		public void AddField(string key, float value) {
			AddField(key, value.ToString());			
		}
		
		/// <summary>
		/// Joins values under one key with commas; for example, adding "1" and then "2" gives
		/// "1,2".
		/// </summary>
		public void Accumulate(string key, string value) {
			string cumulate = "";
			if (parameters.ContainsKey(key)) {
				cumulate = parameters[key] + ",";
			}
			parameters[key] = cumulate + value;
		}
		
		/// <summary>
		/// Signature text is the action path, each key followed by its value in sorted order, and
		/// then the secret. For example, "log/endGameSession.do" with _api_key=K and id=5 gives
		/// "log/endGameSession.do_api_keyKid5" plus the secret, since '_' sorts before lowercase
		/// letters.
		/// </summary>
		private WWWForm getForm() {
			StringBuilder encryptStr = new StringBuilder();
			encryptStr.Append(url);
			foreach (DictionaryEntry de in parameters) {
				// Binary values are left out of the signed text but are still posted below.
				if (!(de.Value is byte[])) {
					encryptStr.Append(de.Key).Append(de.Value);
				}
			}
			encryptStr.Append(SolraLio.Secret);
			byte[] result = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(encryptStr.ToString()));
			string b64sig = Convert.ToBase64String(result);
			// Makes the Base64 digest URL-safe; the '=' padding becomes spaces, which Trim
			// removes, so the 16-byte MD5 becomes 22 characters.
			b64sig = b64sig.Replace('+', '-').Replace('/', '_').Replace('=', ' ').Trim();
			
			WWWForm form = new WWWForm();
			foreach (DictionaryEntry de in parameters) {
				if (de.Value is byte[]) {
					form.AddBinaryData(de.Key.ToString(), (byte[])de.Value);
				} else {
					form.AddField(de.Key.ToString(), de.Value.ToString());
				}
			}
			// Added after the signature is computed, so _sig never signs itself.
			form.AddField("_sig", b64sig);
			Debug.Log("sig=" + b64sig);
			return form;
		}
		
		/// <summary>
		/// Posts the same signed form synchronously and blocks until the whole reply body is read;
		/// HTTP errors surface as exceptions from GetResponse.
		/// </summary>
		public string SendAndWait() {
			// Create a request using a URL that can receive a post. 
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(SolraLio.BasePath + url);
			// Set the Method property of the request to POST.
			request.Method = "POST";
			WWWForm form = getForm();
			// Convert POST data to a byte array.
			byte[] bytesFormData = form.data;
			// Set the ContentType property of the WebRequest.
			request.ContentType = "application/x-www-form-urlencoded";
			// Set the ContentLength property of the WebRequest.
			request.ContentLength = bytesFormData.Length;
			// Get the request stream.
			Stream dataStream = request.GetRequestStream();
			// Write the data to the request stream.
			dataStream.Write(bytesFormData, 0, bytesFormData.Length);
			// Close the Stream object.
			dataStream.Close();
			// Get the response.
			HttpWebResponse response = (HttpWebResponse) request.GetResponse();
			
			// Get the stream containing content returned by the server.
			Stream resDataStream = response.GetResponseStream();
			StreamReader reader = new StreamReader(resDataStream);
			string text = reader.ReadToEnd();
			response.Close();
			return text;
		}
		
		/// <summary>
		/// Returns at once, and the WWW downloads in the background; its text goes to
		/// MuseResponse.Handle when finished.
		/// </summary>
		public WWW Send() {
			return new WWW(SolraLio.BasePath + url, getForm());
		}
	}
}

namespace MelbeTix {
	public class SystemSetting {
		private MultiplayerServer[] servers;
		private string socialNetwork = "Muse";
		
		public SystemSetting() {}
		
		public string SocialNetwork {
			set { socialNetwork = value; }
			get { return socialNetwork; }
		}
		
		public MultiplayerServer[] Servers {
			set { servers = value; }
			get { return servers; }			
		}
		
		/// <summary>
		/// Both socialNetwork and servers must exist in the JSON, or this throws. Servers are
		/// imported one by one in array order.
		/// </summary>
		public static SystemSetting Parse(string str) {
			IDictionary dict = (IDictionary) JsonConvert.Import(str);
			SystemSetting ret = new SystemSetting();
			ret.socialNetwork = dict["socialNetwork"].ToString();
			JsonArray svrs = (JsonArray) JsonConvert.Import(dict["servers"].ToString());
			ret.servers = new MultiplayerServer[svrs.Count];
			int i = 0;
			foreach (object obj in svrs) { 
				ret.servers[i++] = (MultiplayerServer) JsonConvert.Import(typeof(MultiplayerServer), obj.ToString());
			}
			return ret;
		}
	}
}

namespace MelbeTix {
	public class UserSetting {
		
		private CommonLanguage language;
		
		public UserSetting() {}
		
		/// <summary>
		/// Any stored value not defined in CommonLanguage reads back as English.
		/// </summary>
		public CommonLanguage Language {
			set {
				language = value;
			}
			
			get {
				if (System.Enum.IsDefined(typeof(CommonLanguage), language)) {
					return language;
				}
				return CommonLanguage.English;
			}
		}
	}
}

namespace MelbeTix {
	/// <summary>
	/// Game description filled by JSON import, with WebUrl, Items and FullVersionPurchased set
	/// afterwards by InitializeHandler.
	/// </summary>
	public class Game {

		private int id;
		
		private string name;
		
		private string title;
		
		private string webUrl;
		
		private int channelId;
		
		private double standaloneVersion;
		
		private MuseItem[] items;
		
		private bool fullVersionPurchased = false;
		
		public int ChannelId {
			set { channelId = value; }
			get { return channelId; }
		}
		
		public bool FullVersionPurchased {
			set { fullVersionPurchased = value; }
			get { return fullVersionPurchased; }
		}

		public int Id {
			set { id = value; }
			get { return id; }
		}

		public MuseItem[] Items {
			set { items = value; }
			get { return items; }
		}

		public string Name {
			set { name = value; }
			get { return name; }
		}

		public string Title {
			set { title = value; }
			get { return title; }
		}
		
		public string WebUrl {
			set { webUrl = value; }
			get { return webUrl; }
		}

		public double StandaloneVersion {
			set { standaloneVersion = value; }
			get { return standaloneVersion; }
		}

		public override string ToString() {
			string ret = "id=" + id + ",name=" + name
				+ ",title=" + title + ",url=" + webUrl 
				+ ",channelId=" + channelId + ",standaloneVersion=" + standaloneVersion
				+ ",fullVersionPurchased=" + fullVersionPurchased
				+ ",items=[";
			// Items stay null when the init result had no items section, so null is printed as an
			// empty list.
			foreach (MuseItem item in items ?? new MuseItem[0]) {
				ret = ret + item.Id + ":" + item.Name 
						+ (item.Purchased ? "-PURCHASED" : "") + ",";
			}
			ret = ret + "]";
			return ret;
		}
	}
}

namespace MelbeTix {
	public class Utils {
		[DllImport("GetMACAddress", EntryPoint = "GetPrimaryMACAddress")]
		private static extern UInt64 GetPrimaryMACAddress();
		
		/// <summary>
		/// Reads a 64-bit value from the native plugin, whose low six bytes are the address, and
		/// prints them from the highest byte to the lowest. For example, 0x0A1B2C3D4E5F gives
		/// "A:1B:2C:3D:4E:5F", because {X} has no width and drops leading zeros.
		/// </summary>
		public static string GetMacAddress() {
			try {
				UInt64 mac = GetPrimaryMACAddress();
				byte a1 = (byte)mac; mac >>= 8;
				byte a2 = (byte)mac; mac >>= 8;
				byte a3 = (byte)mac; mac >>= 8;
				byte a4 = (byte)mac; mac >>= 8;
				byte a5 = (byte)mac; mac >>= 8;
				byte a6 = (byte)mac;
				return string.Format("{5:X}:{4:X}:{3:X}:{2:X}:{1:X}:{0:X}", a1, a2, a3, a4, a5, a6 );
			} catch (Exception oops) {
				// Any failure, such as the native library not loading, yields six zero octets
				// instead of an exception.
				return "00:00:00:00:00:00";
			}
		}
	}
}
