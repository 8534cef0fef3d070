// Plays a game script's part against the server stand-in that basePath.txt points at:
// Example.exe USER PASSWORD SCORE
using System;
using MelbeTix;

class Program {
	static void Main(string[] args) {
		// Initialize has to come before Login. Each WWW goes through MuseResponse.Handle and then
		// to its action's handler.
		Console.WriteLine("initialized: " + SolraLio.InitializeHandler(MuseResponse.Handle(SolraLio.Initialize("sky-race-key", "sky-race-secret"))));
		Console.WriteLine("signed in: " + SolraLio.LoginHandler(MuseResponse.Handle(SolraLio.Login(args[0], args[1]))));
		SolraLio.TrackGameStartHandler(MuseResponse.Handle(SolraLio.TrackGameStart("race", 1)));
		Console.WriteLine("score saved as entry " + ScoresManager.SaveScoreHandler(MuseResponse.Handle(ScoresManager.SaveScore(1, "race", int.Parse(args[2])))));
		MuseUser[] top = ScoresManager.GetTopUsersHandler(MuseResponse.Handle(ScoresManager.GetTopUsers(1, "race", ScoresManager.TimeSpan.ALL_TIME, 10)));
		// A null leaderboard is treated as empty.
		foreach (MuseUser user in top ?? new MuseUser[0]) {
			Console.WriteLine("top " + user.Rank + ": " + user.Name + " " + user.Score);
		}
		int[] rank = ScoresManager.GetUserRankHandler(MuseResponse.Handle(ScoresManager.GetUserRank(1, "race", ScoresManager.TimeSpan.ALL_TIME)));
		// rank holds [position, count]. On the server shown, the position is 0 when the user has
		// no entry, since FindIndex gives -1 and 1 is added.
		Console.WriteLine(rank == null ? "no rank" : "your rank: " + rank[0] + " of " + rank[1]);
		SolraLio.TrackGameEnd();
		Console.WriteLine("game session ended");
	}
}
