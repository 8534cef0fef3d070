using System;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace MelbeTix {
	/// <summary>
	/// Class that wraps information about one achievement.
	/// Achievements are general (or in other terms game specific) trophies that user gets 
	/// when completing different tasks. Achievements are posted by <see cref="ScoresManager.SetAchievement(string)"/> method.
	/// </summary>
	public class Achievement {
		
		
		private int id = 0;
		
		private string name = null;

		private int difficulty = 0;
		
		private bool achieved = false;
		
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MelbeTix.Achievement"/> class.
		/// </summary>
		public Achievement ()
		{
		}
		
		
		
		
		/// <summary>
		/// Gets or sets whether the user has the achievement.
		/// </summary>
		/// <value>
		/// <c>true</c> if user has the achievement; otherwise, <c>false</c>.
		/// </value>
		public bool Achieved {
			get {
				return achieved;
			}
			set {
				achieved = value;
			}
		}

		
		/// <summary>
		/// Gets  or sets an int value that represents the difficulty of the achievement.
		/// </summary>
		/// <value>
		/// The difficulty.
		/// </value>
		public int Difficulty {
			get {
				return difficulty;
			}
			set {
				difficulty = value;
			}
		}
		
		
		/// <summary>
		/// Gets or sets the int value that represents the id of the achievement.
		/// </summary>
		/// <value>The id of the achievement.</value>
		public int Id {
			get {
				return id;
			}
			set {
				id = value;
			}
		}
		
		
		
		/// <summary>
		/// Gets or sets the (key)name of the achievement.
		/// </summary>
		/// <value>The key name of the achievement.</value>
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}
		
		
		/// <summary>
		/// Returns the id, name and achieved state of the object in a string.
		/// </summary>
		/// <returns>The id, name and achieved state of the object in a string.</returns>
		public override string ToString () {
			return "id="+id+",name="+name+",achieved="+achieved;
		}
		
		
		/// <summary>
		/// Parses JSON, retrieved from the server, into achievements.
		/// </summary>
		/// <returns>Array of <see cref="MelbeTix.Achievement"/> objects.</returns>
		/// <param name="str">Formatted string.</param>
		public static Achievement[] ParseAchievements (string str) {
			
			// The whole string must be a JSON array; a top-level object makes this cast throw.
			Jayrock.Json.JsonArray ja = (JsonArray)JsonConvert.Import (str);

			Achievement[] achievements = new Achievement[ja.Count];

			int i = 0;


			foreach (object json in ja) {
				// Each element is written back to text and imported again so the importer can map
				// it onto the properties.
				Achievement achievement = (Achievement)JsonConvert.Import (typeof(Achievement), json.ToString());

				// Elements are kept in server order, and the array length equals the element
				// count.
				achievements[i++] = achievement;
			}
			return achievements;
		}

	}
}
