/*
 * xUnit tests that run the SolraLio client against the test server that Platform provides,
 * covering start-up, sign-in, offline sign-in, game sessions, serial activation and request
 * signing. Each test first calls Start or SignIn, sends requests through Call, then checks the
 * client's state or Server.LastRequest, which holds the values the server received in its latest
 * request. Handlers such as LoginHandler take the response of the request built by the matching
 * call.
 */
using System;
using System.IO;
using System.Linq;
using MelbeTix;
using UnityEngine;
using Xunit;

// Jobs 1 to 5 and 14: start-up, sign-in, offline sign-in, game sessions, serial activation, signing.
public class StartTests : Platform {
	[Fact]
	public void StartUpWithASavedSessionFillsTheGameAndTheUser() {
		SignIn("alice", "wonderland");
		Assert.True(Start());
		Assert.Equal("1", Server.LastRequest["userId"]);
		Assert.Equal("alice", SolraLio.User.Name);
		Assert.Equal("Sky Race", SolraLio.Game.Title);
		Assert.Equal("http://localhost/games/sky-race/", SolraLio.Game.WebUrl);
		Assert.Equal(new[] { "FIRST_FLIGHT", "ACE" }, SolraLio.Achievements.Select(a => a.Name));
		Assert.Equal("Turbo", SolraLio.Game.Items[1].Name);
		Assert.Equal(7777, SolraLio.SystemSetting.Servers[0].Port);
		Assert.Equal("Local", SolraLio.SystemSetting.SocialNetwork);
		Assert.NotNull(SolraLio.UserData);
		Assert.NotNull(SolraLio.SessionSecret);
	}

	[Fact]
	public void AWebPlayerTakesTheServerAddressFromThePage() {
		// An empty data folder makes start-up fail, so the second Start can only succeed by taking
		// the address from the page. The finally block restores DataPath so that later tests start
		// normally.
		Application.dataPath = Folder("nowhere/");
		try {
			Assert.False(Start());
			Page(RuntimePlatform.WindowsWebPlayer, () => {
				Application.absoluteURL = Base + "userlib/sky-race.unity3d";
				Assert.True(Start());
			});
		} finally {
			Application.dataPath = DataPath;
		}
		Assert.Equal(Base, SolraLio.BasePath);
		Assert.Equal("true", Server.LastRequest["webPlayer"]);
	}

	[Fact]
	public void SignInRefusesAWrongPassword() {
		Start();
		// A wrong password must return false without blocking a later correct sign-in.
		Assert.False(SolraLio.LoginHandler(Call(SolraLio.Login("alice", "rabbit"))));
		Assert.True(SolraLio.LoginHandler(Call(SolraLio.Login("alice", "wonderland"))));
		Assert.Equal(1, SolraLio.User.Id);
	}

	[Fact]
	public void OfflineSignInReadsTheEncryptedCopy() {
		SignIn("bob", "builder");
		SolraLio.NullUser();
		Assert.Null(SolraLio.User);
		// The saved copy in PlayerPrefs must not contain the name in plain text, yet OfflineLogin
		// must still restore it after NullUser cleared User.
		Assert.DoesNotContain("bob", PlayerPrefs.GetString("saved_game_info"));
		Assert.True(SolraLio.OfflineLogin());
		Assert.Equal("bob", SolraLio.User.Name);
	}

	[Fact]
	public void AGameSessionIsStartedAndEnded() {
		SignIn("alice", "wonderland");
		SolraLio.TrackGameStartHandler(Call(SolraLio.TrackGameStart("race", 2)));
		Assert.Equal(Environment.ProcessorCount.ToString(), Server.LastRequest["cpuCount"]);
		Assert.Equal("2", Server.LastRequest["level"]);
		Assert.Single(Server.OpenGameSessions);
		SolraLio.TrackGameEnd();
		Assert.Empty(Server.OpenGameSessions);
	}

	[Fact]
	public void TheLicenceServerRefusesEverySerial() {
		Start();
		MuseResponse activated = Call(SolraLio.ActivateSerialCode("SKY-1234", "alice", "wonderland"));
		Assert.False(activated.Success);
		Assert.Equal("LICENSE_REFUSED", activated.ErrorCode);
		// Each hex octet is rewritten as two lowercase digits, so "A:1B" becomes "0a:1b". This
		// matches the format of the Linux /sys/class/net address files.
		string mac = string.Join(":", Server.LastRequest["macAddress"].Split(':').Select(h => Convert.ToByte(h, 16).ToString("x2")));
		Assert.NotEqual("00:00:00:00:00:00", mac);
		Assert.Contains(mac, Directory.GetDirectories("/sys/class/net").Select(d => File.ReadAllText(d + "/address").Trim()));
		Assert.False(Call(SolraLio.ActivateSerialCode("SKY-1234", "alice", "new", "new")).Success);
		Assert.False(Call(SolraLio.ResendSerialNumber("alice@example.com")).Success);
	}

	[Fact]
	public void RequestsAreSignedAndABadSignatureIsRefused() {
		SignIn("alice", "wonderland");
		MuseRequest request = new MuseRequest("game/updateUserData.do");
		request.Accumulate("visited", "north");
		request.Accumulate("visited", "south");
		Assert.True(MuseResponse.Parse(request.SendAndWait()).Success);
		Assert.Equal("north,south", Server.LastRequest["visited"]);
		foreach (string field in new[] { "_api_key", "_session_secret", "_user_id", "_user_secret", "_sig" }) {
			Assert.NotNull(Server.LastRequest[field]);
		}
		// A wrong secret must be rejected by the server, and InitializeHandler must then report
		// failure.
		MuseResponse refused = Call(SolraLio.Initialize("sky-race-key", "not-the-secret"));
		Assert.Equal("INVALID_SIGNATURE", refused.ErrorCode);
		Assert.False(SolraLio.InitializeHandler(refused));
	}
}
