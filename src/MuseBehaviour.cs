using UnityEngine;

namespace MelbeTix {
	/// <summary>
	/// You can use this class as a base for your own script or just add it to the app as a component.
	/// </summary>
	public class MuseBehaviour : MonoBehaviour{

		
		/// <summary>
		/// Initializes the page.
		/// </summary>
		public void InitializePage () {

            if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
            {
				// The object name is passed so the page can call back into this GameObject, which
				// is presumably how SetGameUrl gets invoked. A name containing a double quote
				// would break the script.
				Application.ExternalEval("initializeGame(\"" + this.name + "\")");
			}

		}


		
		/// <summary>
		/// Sets the game URL.
		/// </summary>
		/// <param name='url'>
		/// URL.
		/// </param>
		public void SetGameUrl (string url) {
			
			// This sets a static value, so it affects every SolraLio user, not just this
			// component.
			SolraLio.SpecifiedWebUrl = url;
			
		}


	}
}
