using System;
using System.Globalization;
using UnityEngine;
using Jayrock.Json.Conversion;

namespace MelbeTix {
	
	
	public class ScoresManager {
		
		/// <summary>
		/// The timescale to be used.
		/// </summary>
		public enum TimeSpan { 
			/// ALL TIME.
			ALL_TIME, 

			/// WEEKLY.
			WEEKLY 
		};
		

		
		/// <summary>
		/// Saves the score.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='score'>
		/// Score.
		/// </param>
		public static WWW SaveScore (int score)
		{
			// Level 0, a null mode and room 0 all fall below the guards in the full overload, so
			// only the score is sent.
			return SaveScore (0, null, score, 0);
		}
		

		
		/// <summary>
		/// Saves the score.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='level'>
		/// Level.
		/// </param>
		/// <param name='mode'>
		/// Mode.
		/// </param>
		/// <param name='score'>
		/// Score.
		/// </param>
		public static WWW SaveScore (int level, string mode, int score)
		{
			return SaveScore (level, mode, score, 0);
		}


		/// <summary>
		/// Saves the score.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='level'>
		/// Level.
		/// </param>
		/// <param name='mode'>
		/// Mode.
		/// </param>
		/// <param name='score'>
		/// Score.
		/// </param>
		/// <param name='gameRoomId'>
		/// Game room id.
		/// </param>
		public static WWW SaveScore (int level, string mode, int score, long gameRoomId)
		{

			MuseRequest request = new MuseRequest ("game/saveScore.do");
			
			request.AddField ("score", score);

			// Zero or negative levels, a null mode and non-positive room ids are left out of the
			// request rather than sent as values.
			if (level > 0)
				request.AddField ("level", level);
		
			if (mode != null)
				request.AddField ("mode", mode);

			if (gameRoomId > 0)
				request.AddField ("gameRoomId", gameRoomId);
			
			return request.Send ();
			
		}
		

		
		/// <summary>
		/// A handler method for processing a response of <see cref="ScoresManager.SaveScore(int,string,int,long)"/> method.
		/// </summary>
		/// <param name='response'>
		/// Response of the request.
		/// </param>
		public static long SaveScoreHandler (MuseResponse response)
		{

			// Zero stands for both failure and a missing response, so a real entry id of 0 could
			// not be told apart from an error.
			return (response != null && response.Success) ? response.GetResultAsLong () : 0;

		}
		
		
		
		/// <summary>
		/// Updates a score.
		/// </summary>
		/// <param name='scoreEntryId'>
		/// Return value of a <see cref="ScoresManager.SaveScore(int,string,int,long)"/> method.
		/// </param>
		/// <param name='score'>
		/// New value.
		/// </param>
		public static void UpdateScore (long scoreEntryId, int score)
		{

			MuseRequest request = new MuseRequest ("game/updateScore.do");
			
			// The entry id is sent under the name "gamerId".
			request.AddField ("gamerId", scoreEntryId);
			request.AddField ("score", score.ToString());
			// The WWW is not returned, so callers have no way to learn whether the update
			// succeeded.
			request.Send ();
			
		}
		

		/// <summary>
		/// Sets an achievement.
		/// </summary>
		/// <param name='achievement'>
		/// Achievement.
		/// </param>
		public static void SetAchievement (string achievement)
		{
			
			MuseRequest request = new MuseRequest ("game/setAchievement.do");

			request.AddField ("achievementName", achievement);

			request.Send ();
			
		}
		

		/// <summary>
		/// Gets the top users without a specific level and mode selected.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='records'>
		/// The number of records to retrieve.
		/// </param>
		public static WWW GetTopUsers (int records)
		{
			
			return GetTopUsers (0, null, TimeSpan.ALL_TIME, records);
		}
		
		
		
		/// <summary>
		/// Gets the top users.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='level'>
		/// Specific level.
		/// </param>
		/// <param name='mode'>
		/// Specific mode.
		/// </param>
		/// <param name='timeSpan'>
		/// Time scale to use.
		/// </param>
		/// <param name='records'>
		/// The number of records to retrieve.
		/// </param>
		public static WWW GetTopUsers (int level, string mode, TimeSpan timeSpan, int records)
		{

			MuseRequest request = new MuseRequest ("game/getTopUsers.do");
			
			if (level > 0)
				request.AddField ("level", level);
		
			if (mode != null)
				request.AddField ("mode", mode);
				
			// The enum name itself is sent, e.g. "ALL_TIME" or "WEEKLY", so renaming a member
			// changes what the server receives.
			request.AddField ("timeSpan", timeSpan.ToString());
			request.AddField ("records", records);
			
			return request.Send ();
		}
		
		
		
		/// <summary>
		/// A handler method for processing a response of <see cref="ScoresManager.GetTopUsers(int)"/> or <see cref="ScoresManager.GetTopUsers(int,string,ScoresManager.TimeSpan,int)"/> methods.
		/// </summary>
		/// <returns>
		/// The array of <see cref="MuseUser"/> objects.
		/// </returns>
		/// <param name='response'>
		/// Response of the request.
		/// </param>
		public static MuseUser[] GetTopUsersHandler (MuseResponse response)
		{

			if (response != null  && response.Success) {

				Jayrock.Json.JsonArray array =response.getResultAsArray();
				
				// The array is sized from the response, so each element fills exactly one slot.
				MuseUser[] users = new MuseUser[array.Count];

				int i = 0;

				foreach (Jayrock.Json.JsonObject json in array) {

					// Each entry must contain a "user" object and a "rank"; if either is missing,
					// the import or the parse throws instead of returning null.
					MuseUser user = (MuseUser)JsonConvert.Import (typeof(MuseUser), json["user"].ToString());
									
					if (json["score"]!=null) {
						// A score is optional per entry; when it is absent, the user keeps
						// whatever Score the import gave it.
						user.Score =  float.Parse(Convert.ToString(json["score"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
					}
					
					user.Rank = int.Parse (json["rank"].ToString());

					users[i++] = user;

				}

							
				return users;

			} else {
				return null;
			}

		}
		
		
		

		/// <summary>
		/// Gets the user rank without specific level and mode selected.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		public static WWW GetUserRank ()
		{
			
			return GetUserRank (0, null, TimeSpan.ALL_TIME);
		}

		
		
		/// <summary>
		/// Gets the user rank.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='level'>
		/// Level.
		/// </param>
		/// <param name='mode'>
		/// Mode.
		/// </param>
		/// <param name='timeSpan'>
		/// Time scale to use.
		/// </param>
		public static WWW GetUserRank (int level, string mode, TimeSpan timeSpan)
		{

			MuseRequest request = new MuseRequest ("game/getUserRank.do");
			
			if (level > 0)
				request.AddField ("level", level);
		
			if (mode != null)
				request.AddField ("mode", mode);
				
			request.AddField ("timeSpan", timeSpan.ToString());
			
			return request.Send ();
		}
		

		/// <summary>
		/// A handler method for processing a response of <see cref="ScoresManager.GetUserRank()"/> or <see cref="ScoresManager.GetUserRank(int,string,ScoresManager.TimeSpan)"/> methods.
		/// </summary>
		/// <returns>
		/// The array of integers containing [rank, total players].
		/// </returns>
		/// <param name='response'>
		/// Response of the request.
		/// </param>
		public static int[] GetUserRankHandler (MuseResponse response)
		{
			
			if (response != null  && response.Success) {

				Jayrock.Json.JsonArray array =response.getResultAsArray();
				
				int[] rank = new int[2];

				// The result must hold at least two numbers in the order [rank, total]; a shorter
				// array throws.
				rank[0] = int.Parse(array[0].ToString());
				rank[1] = int.Parse(array[1].ToString());

				return rank;
				
			} else {
				return null;
			}
			
		}
		
	}
}
