using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace MelbeTix {


	public class UserData {
		
		/// <summary>
		/// Picks how SetInt and SetFloat combine a new number with the one already stored under the
		/// key.
		/// </summary>
		public enum SetNumberLogic {
			REPLACE,
			ADD,
			REPLACE_IF_BIGGER,
			REPLACE_IF_SMALLER
		}
		
		private IDictionary data;

		/// <summary>
		/// Set by every setter and cleared after Update sends, so Update sends nothing when no
		/// setter has run.
		/// </summary>
		private bool touched = false;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MelbeTix.UserData"/> class.
		/// Typically used internally for creating a user data object that contains the given data map.
		/// A developer should create <see cref="UserData"/> objects using <see cref="MuseUser.UserData"/> property.
		/// </summary>
		/// <param name='data'>
		/// Data.
		/// </param>
		public UserData (IDictionary data) 
		{
			// The dictionary is kept by reference, so writes here change the caller's map and the
			// caller's changes show up here.
			this.data = data;
		}
		
		
		/// <summary>
		/// Determines whether this instance has a value for the specified key.
		/// </summary>
		/// <returns>
		/// true if the UserData object contains the specified key; otherwise, false.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public bool HasKey (string key)
		{
			return data.Contains (key);
		}
		
		
		
		/// <summary>
		/// Gets the int value for the specified key.
		/// </summary>
		/// <returns>
		/// The integer value for the specified key. If value not found or the value type is not an integer then <paramref name="defaultValue"/> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defaultValue'>
		/// Default value that will be returned if a proper value is not found.
		/// </param>
		public int GetInt (string key, int defaultValue)
		{
			// Indexing a missing key gives null here rather than throwing, which falls through to
			// the default.
			object value = data [key];
			
			if (value != null) {
				try {
					
					// The value is parsed from its text, so a stored "7" or 7 both read back as 7,
					// while "7.5" fails and the default is returned.
					return int.Parse (value.ToString ());
					
				} catch {}
			}
			
			return defaultValue;
		}

		
		/// <summary>
		/// Gets the int value for the specified key. This is a convenient method that returns default value <c>0</c>. 
		/// </summary>
		/// <returns>
		/// The integer value for the specified key. If value not found then <c>0</c> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public int GetInt (string key) 
		{
			return GetInt (key, 0);
		}

		

		
		/// <summary>
		/// Gets the float value for the specified key.
		/// </summary>
		/// <returns>
		/// The float value for the specified key. If value not found or the value type is not float then <paramref name="defaultValue"/> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defaultValue'>
		/// Default value that will be returned if a proper value is not found.
		/// </param>
		public float GetFloat (string key, float defaultValue)
		{
			object value = data [key];
			
			if (value != null) {
				try {
					
					return float.Parse (Convert.ToString (value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
					
				} catch {}
			}
			
			return defaultValue;
		}

		
		/// <summary>
		/// Gets the float value for the specified key. This is a convenient method that returns default value <c>0.0f</c>. 
		/// </summary>
		/// <returns>
		/// The float value for the specified key. If value not found then <c>0.0f</c> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public float GetFloat (string key) 
		{
			return GetFloat (key, 0.0f);
		}
		

		/// <summary>
		/// Gets the string value for the specified key.
		/// </summary>
		/// <returns>
		/// The string value for the specified key. If value not found then <paramref name="defaultValue"/> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defaultValue'>
		/// Default value that will be returned if a proper value is not found.
		/// </param>
		public string GetString (string key, string defaultValue)
		{
			object value = data [key];
			
			if (value != null) {
				return value.ToString ();
			}
			
			return defaultValue;
		}

		
		/// <summary>
		/// Gets the string value for the specified key. This is a convenient method that returns default value <c>""</c>. 
		/// </summary>
		/// <returns>
		/// The string value for the specified key. If value not found then <c>""</c> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public string GetString (string key) 
		{
			return GetString (key, "");
		}

		
		
		/// <summary>
		/// Gets the boolean value for the specified key.
		/// </summary>
		/// <returns>
		/// The boolean value for the specified key. If value not found or the value type is not a boolean then <paramref name="defaultValue"/> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key
		/// </param>
		/// <param name='defaultValue'>
		/// Default value that will be returned if a proper value is not found.
		/// </param>
		public bool GetBool (string key, bool defaultValue)
		{
			object value = data [key];
			
			if (value != null) {
				try {
					// Only text that bool.Parse accepts counts, such as "True" or "false"; "1"
					// falls back to the default.
					return bool.Parse (value.ToString ());
					
				} catch {}
			}
			
			return defaultValue;
		}
		
		
		
		/// <summary>
		/// Gets the boolean value for the specified key. This is a convenient method that returns default value <c>false</c>. 
		/// </summary>
		/// <returns>
		/// The boolean value for the specified key. If value not found then <c>false</c> is returned.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public bool GetBool (string key) 
		{
			return GetBool (key, false);
		}

		
		
		/// <summary>
		/// Sets the int data for the specified key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		/// <param name='logic'>
		/// Logic to use if other data for the specified key exists.
		/// </param>
		public void SetInt (string key, int value, SetNumberLogic logic)
		{
			// A missing key reads as 0, so REPLACE_IF_BIGGER with -5 on an empty key stores
			// nothing, while ADD starts the sum from 0.
			int dataValue = GetInt(key);
			
			if (logic == SetNumberLogic.REPLACE) {
				data [key] = value;
			}else if (logic == SetNumberLogic.REPLACE_IF_BIGGER) {
				if (value > dataValue) {
					data [key] = value;
				}
			}else if (logic == SetNumberLogic.REPLACE_IF_SMALLER) {
				if (value < dataValue) {
					data [key] = value;
				}
			}else if (logic == SetNumberLogic.ADD) {
				// int addition wraps on overflow here, so 2147483647 plus 1 is stored as
				// -2147483648.
				data [key] = dataValue + value;
			}
			
			// Marked dirty even when the conditional branch skipped the write, so Update may
			// resend values that did not change.
			touched = true;
		}

		
		/// <summary>
		/// Sets the int data for the specified key. This is a convenient method that replaces the value for the specified key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public void SetInt (string key, int value)
		{			
			SetInt (key, value, SetNumberLogic.REPLACE);			
		}

		
		
		
		/// <summary>
		/// Sets the float data for the specified key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		/// <param name='logic'>
		/// Logic to use if other data for the specified key exists.
		/// </param>
		public void SetFloat (string key, float value, SetNumberLogic logic)
		{
			// Missing or unparsable values read as 0.0f, with the same empty-key effects as
			// SetInt.
			float dataValue = GetFloat(key);
			
			if (logic == SetNumberLogic.REPLACE) {
				data [key] = value;
			}else if (logic == SetNumberLogic.REPLACE_IF_BIGGER) {
				if (value > dataValue) {
					data [key] = value;
				}
			}else if (logic == SetNumberLogic.REPLACE_IF_SMALLER) {
				if (value < dataValue) {
					data [key] = value;
				}
			}else if (logic == SetNumberLogic.ADD) {
				data [key] = dataValue + value;
			}
			
			touched = true;
		}
		
		
		/// <summary>
		/// Sets the float data for the specified key. This is a convenient method that replaces the value for the specified key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public void SetFloat (string key, float value)
		{
			SetFloat (key, value, SetNumberLogic.REPLACE);			
		}

		
		
		/// <summary>
		/// Sets the boolean data for the specified key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public void SetBool (string key, bool value)
		{
			data [key] = value;
			
			touched = true;
		}
		
		
		/// <summary>
		/// Sets the string data for the specified key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public void SetString (string key, string value)
		{
			data [key] = value;
			
			touched = true;
		}
		

		
		/// <summary>
		/// Stores the modified data on server side. This is a web request and it does not instantly update the data on user instance.
		/// </summary>
		public void Update ()
		{
			
			if (touched) {
				// Every key is sent each time, not just the changed ones, each as a form field
				// named by the key.
				MuseRequest request = new MuseRequest ("game/updateUserData.do");

				foreach (string key in this.data.Keys) {
					// A null value is sent as empty text; numbers are written with a dot, as
					// GetFloat reads them.
					request.AddField (key, Convert.ToString (data[key], CultureInfo.InvariantCulture));
				}

				request.Send ();
				
				// The flag is cleared once the request is sent, without waiting for a reply, so a
				// failed upload is not retried.
				touched = false;
			}
			
			
			
		}
		
		
	}
}
