/*
 * Drives the library end to end against the in-process server from Platform. Each test signs a
 * user in, makes calls through Call, and checks three things: what the handlers return, what
 * reached the server through Server.LastRequest, and what a later Start brings back. The server's
 * players, scores and lobbies live for the whole run and are shared by every test, so the
 * leaderboard tests use different levels (4 and 9). Page swaps the console and the platform to
 * capture what goes to the hosting page. Culture and SpecifiedWebUrl are put back in finally
 * blocks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using MelbeTix;
using UnityEngine;
using Xunit;

// Jobs 6 to 13: friends, language, scores, leaderboards, items, user data, chat and the page.
public class GameTests : Platform {
	[Fact]
	public void FriendsAndFollowers() {
		SignIn("carol", "singer");
		// Friendship is one-way: makeFriend adds bob's id only to carol's set, and the server
		// keeps a set, so repeating the call adds nothing.
		Assert.True(SolraLio.MakeFriendHandler(Call(SolraLio.MakeFriend(2))));
		// The server's Find refuses an id that no user has with UNKNOWN_USER, and the assert
		// expects the handler to turn that refusal into false.
		Assert.False(SolraLio.MakeFriendHandler(Call(SolraLio.MakeFriend(99))));
		Assert.Contains(SolraLio.GetFriendsHandler(Call(SolraLio.GetFriends())).Cast<MuseUser>(), u => u.Name == "bob");
		Assert.True(SolraLio.IsFriendHandler(Call(SolraLio.IsFriend(2))));
		Assert.False(SolraLio.IsFriendHandler(Call(SolraLio.IsFriend(1))));
		// Start initializes again with the signed-in user's id and secret, so the friends list
		// here comes from the server's record.
		Start();
		Assert.Contains(SolraLio.User.Friends.Cast<MuseUser>(), u => u.Id == 2);
		SignIn("bob", "builder");
		// Followers are the users whose friend set holds the caller's id, so bob sees carol after
		// her makeFriend.
		Assert.Contains(SolraLio.GetFollowersHandler(Call(SolraLio.GetFollowers())).Cast<MuseUser>(), u => u.Name == "carol");
	}

	[Fact]
	public void LanguageComesBackAtTheNextStartUp() {
		SignIn("alice", "wonderland");
		SolraLio.SetLanguage(CommonLanguage.German);
		// The local French is overwritten at the next Start by the German the server stored, which
		// is what the assert checks.
		SolraLio.UserSetting.Language = CommonLanguage.French;
		Start();
		Assert.Equal(CommonLanguage.German, SolraLio.UserSetting.Language);
	}

	[Fact]
	public void ScoresAndAchievements() {
		SignIn("carol", "singer");
		long entry = ScoresManager.SaveScoreHandler(Call(ScoresManager.SaveScore(4, "sprint", 50)));
		Assert.True(entry > 0);
		ScoresManager.UpdateScore(entry, 70);
		// No entry has id 16777217, so the server refuses it. LastRequest is recorded before any
		// check, so the sent text is still visible. 16777217 is 2^24 + 1, which a float cannot
		// hold; through a float it would print as 16777216.
		ScoresManager.UpdateScore(16777217, 80);
		Assert.Equal("16777217", Server.LastRequest["gamerId"]);
		// The leaderboard keeps each user's best entry, which is 70 after the update.
		Assert.Equal(70f, ScoresManager.GetTopUsersHandler(Call(ScoresManager.GetTopUsers(4, "sprint", ScoresManager.TimeSpan.ALL_TIME, 5)))[0].Score);
		Call(ScoresManager.SaveScore(4, "sprint", 10, 5));
		Assert.Equal("5", Server.LastRequest["gameRoomId"]);
		ScoresManager.SetAchievement("ACE");
		Start();
		Assert.True(SolraLio.Achievements.Single(a => a.Name == "ACE").Achieved);
		Assert.False(SolraLio.Achievements.Single(a => a.Name == "FIRST_FLIGHT").Achieved);
		SolraLio.NullUser();
		// With the user cleared, the assert expects 0 rather than an entry id.
		Assert.Equal(0, ScoresManager.SaveScoreHandler(Call(ScoresManager.SaveScore(10))));
	}

	[Fact]
	public void LeaderboardsRankEachUsersBestScore() {
		SignIn("alice", "wonderland");
		Call(ScoresManager.SaveScore(9, "duel", 300));
		Call(ScoresManager.SaveScore(9, "duel", 100));
		Call(ScoresManager.SaveScore(9, "solo", 999));
		SignIn("bob", "builder");
		Call(ScoresManager.SaveScore(9, "duel", 400));
		MuseUser[] top = ScoresManager.GetTopUsersHandler(Call(ScoresManager.GetTopUsers(9, "duel", ScoresManager.TimeSpan.WEEKLY, 10)));
		// WEEKLY keeps entries from the last seven days. Per user in level 9 duel, alice's best is
		// 300 (her 100 and her solo 999 drop out) and bob's is 400, so the ranks are bob 1 and
		// alice 2.
		Assert.Equal(new[] { "bob 400 1", "alice 300 2" }, top.Select(u => u.Name + " " + u.Score + " " + u.Rank));
		Assert.Single(ScoresManager.GetTopUsersHandler(Call(ScoresManager.GetTopUsers(1))));
		// getUserRank gives [position, count]: bob is first of the two ranked users.
		Assert.Equal(new[] { 1, 2 }, ScoresManager.GetUserRankHandler(Call(ScoresManager.GetUserRank(9, "duel", ScoresManager.TimeSpan.ALL_TIME))));
		Assert.Equal(2, ScoresManager.GetUserRankHandler(Call(ScoresManager.GetUserRank()))[0]);
	}

	[Fact]
	public void ItemsArePurchasedOnlyOnceMarked() {
		SignIn("bob", "builder");
		Assert.Equal(new[] { "Red wings", "Turbo" }, ItemsManager.GetGameItemsHandler(Call(ItemsManager.GetGameItems())).Cast<MuseItem>().Select(i => i.Name));
		Assert.False(ItemsManager.IsPurchasedHandler(Call(ItemsManager.IsPurchased(2))));
		// These mark the server's record directly; before them isPurchased is false, and after
		// them both isPurchased and the next Start report the purchases.
		Server.MarkPurchased(2, 2);
		Server.MarkFullVersionPurchased(2);
		Assert.True(ItemsManager.IsPurchasedHandler(Call(ItemsManager.IsPurchased(2))));
		Start();
		Assert.True(SolraLio.Game.Items[1].Purchased);
		Assert.True(SolraLio.Game.FullVersionPurchased);
		Action purchase = () => { ItemsManager.PurchaseItem(2); ItemsManager.PurchaseFullVersion(); };
		// On a standalone player the purchases write nothing for the page; on a web player each
		// becomes a page call.
		Assert.DoesNotContain("page:", Page(RuntimePlatform.LinuxPlayer, purchase));
		string page = Page(RuntimePlatform.OSXWebPlayer, purchase);
		Assert.Contains("page: purchaseItem(2)", page);
		Assert.Contains("page: purchaseFullVersion()", page);
	}

	[Fact]
	public void UserDataIsUploadedAndComesBack() {
		SignIn("carol", "singer");
		SolraLio.UserData.SetInt("coins", 5, UserData.SetNumberLogic.ADD);
		SolraLio.UserData.SetInt("coins", 3, UserData.SetNumberLogic.ADD);
		SolraLio.UserData.SetFloat("best", 2.5f, UserData.SetNumberLogic.REPLACE_IF_BIGGER);
		SolraLio.UserData.SetString("nick", "cc");
		SolraLio.UserData.SetBool("music", true);
		SolraLio.UserData.SetString("note", null);
		// Update runs under German culture, where 2.5 would print as 2,5. The server keeps each
		// field as the text sent, so the reads after Start show whether the number went out
		// culture-independently. The float read is then checked again under de-DE.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		SolraLio.UserData.Update();
		Start();
		// Both ADD calls combine before the upload: 5 + 3 = 8 from a missing key.
		Assert.Equal(8, SolraLio.UserData.GetInt("coins"));
		Assert.Equal(2.5f, SolraLio.UserData.GetFloat("best"));
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		try {
			Assert.Equal(2.5f, SolraLio.UserData.GetFloat("best"));
		} finally {
			// Puts back the culture for the tests that run after this one on the thread.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
		}
		Assert.Equal("cc", SolraLio.UserData.GetString("nick"));
		Assert.True(SolraLio.UserData.GetBool("music"));
	}

	[Fact]
	public void ChatLobbiesAndTheInputBox() {
		SignIn("alice", "wonderland");
		Assert.Equal(new[] { 1L }, Members(ChatManager.JoinChat()));
		Assert.Equal(new[] { 1L }, Members(ChatManager.JoinGameChat(3)));
		Assert.Equal(new[] { 16777217L }, Members(ChatManager.JoinChannel(2, 16777217)));
		Assert.Equal(new[] { 1L }, Members(ChatManager.JoinChannel(0, 1)));
		Assert.Empty(Members(ChatManager.RemoveUser(1, 0)));
		Event.current = new Event { type = EventType.KeyDown, keyCode = KeyCode.Return };
		// With Return down on a web player, the input box is focused through the page and the
		// event is marked Used.
		Assert.Contains("page: mesa.chat.Client.focusInputBox()", Page(RuntimePlatform.WindowsWebPlayer, ChatManager.FocusInputBoxIfEnter));
		Assert.Equal(EventType.Used, Event.current.type);
	}

	[Fact]
	public void ThePageInitializesTheGameAndSetsItsUrl() {
		MuseBehaviour behaviour = new MuseBehaviour { name = "SkyRace" };
		Assert.Contains("page: initializeGame(\"SkyRace\")", Page(RuntimePlatform.WindowsWebPlayer, behaviour.InitializePage));
		Assert.DoesNotContain("page:", Page(RuntimePlatform.LinuxPlayer, behaviour.InitializePage));
		behaviour.SetGameUrl("http://localhost/play/");
		try {
			Assert.Equal("http://localhost/play/", SolraLio.getGameUrl());
		} finally {
			// SpecifiedWebUrl is static, so it is cleared for the tests that follow.
			SolraLio.SpecifiedWebUrl = null;
		}
	}

	static long[] Members(WWW www) {
		return Call(www).getResultAsArray().Cast<long>().ToArray();
	}
}
