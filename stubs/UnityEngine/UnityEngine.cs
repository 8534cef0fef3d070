// Stand-in for the Unity engine (UnityEngine.dll), which can't be had here: only the members that
// src/ calls, doing their plain work on this machine so that the library runs outside Unity. The
// host (a test or a program) sets what Unity would take from the player and the page.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.Devices;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine {
	/// <summary>Base class of a game script; here it only has its object's name.</summary>
	public class MonoBehaviour {
		/// <summary>The name of the game object.</summary>
		public string name { get; set; }
	}

	/// <summary>The players that the library tells apart.</summary>
	public enum RuntimePlatform {
		/// <summary>The standalone player that this stand-in reports unless the host sets another.</summary>
		LinuxPlayer,
		/// <summary>The web player on Windows.</summary>
		WindowsWebPlayer,
		/// <summary>The web player on OS X.</summary>
		OSXWebPlayer
	}

	/// <summary>The running player and the page that hosts it.</summary>
	public static class Application {
		/// <summary>The player that runs the game.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		/// <summary>The URL of the page's player file, set by the host.</summary>
		public static string absoluteURL { get; set; }

		/// <summary>The folder of the game's data: the running program's folder unless the host sets it.</summary>
		public static string dataPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

		/// <summary>Runs a script in the hosting page: here it is written to the console.</summary>
		public static void ExternalEval(string script) {
			Console.WriteLine("page: " + script);
		}

		/// <summary>Calls a function of the hosting page: here the call is written to the console.</summary>
		public static void ExternalCall(string functionName, params object[] args) {
			Console.WriteLine("page: " + functionName + "(" + string.Join(",", args) + ")");
		}
	}

	/// <summary>The engine's log: each message goes to the console.</summary>
	public static class Debug {
		/// <summary>Logs a message.</summary>
		public static void Log(object message) {
			Console.WriteLine(message);
		}

		/// <summary>Logs a warning.</summary>
		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}

		/// <summary>Logs an error.</summary>
		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}
	}

	/// <summary>Preferences kept in memory while the program runs.</summary>
	public static class PlayerPrefs {
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();

		/// <summary>Whether a value is kept under the key.</summary>
		public static bool HasKey(string key) {
			return values.ContainsKey(key);
		}

		/// <summary>The value kept under the key, or "" when there is none.</summary>
		public static string GetString(string key) {
			string value;
			return values.TryGetValue(key, out value) ? value : "";
		}

		/// <summary>Keeps the value under the key.</summary>
		public static void SetString(string key, string value) {
			values[key] = value;
		}
	}

	/// <summary>This machine as far as .NET tells it; there is no GPU, so the graphics members describe a null device.</summary>
	public static class SystemInfo {
		/// <summary>The number of processors.</summary>
		public static int processorCount { get { return Environment.ProcessorCount; } }

		/// <summary>The processor's architecture.</summary>
		public static string processorType { get { return RuntimeInformation.OSArchitecture.ToString(); } }

		/// <summary>The memory in megabytes.</summary>
		public static int systemMemorySize { get { return (int) (new ComputerInfo().TotalPhysicalMemory >> 20); } }

		/// <summary>The graphics API's version.</summary>
		public static string graphicsDeviceVersion { get { return "Null Device"; } }

		/// <summary>The graphics device's name.</summary>
		public static string graphicsDeviceName { get { return "Null Device"; } }

		/// <summary>The shader level.</summary>
		public static int graphicsShaderLevel { get { return 0; } }

		/// <summary>Whether image effects are supported.</summary>
		public static bool supportsImageEffects { get { return false; } }

		/// <summary>Whether shadows are supported.</summary>
		public static bool supportsShadows { get { return false; } }
	}

	/// <summary>A form to post, URL-encoded.</summary>
	public class WWWForm {
		readonly List<string> fields = new List<string>();

		/// <summary>Adds a text field.</summary>
		public void AddField(string fieldName, string value) {
			fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));
		}

		/// <summary>Adds a field of bytes.</summary>
		public void AddBinaryData(string fieldName, byte[] contents) {
			fields.Add(Uri.EscapeDataString(fieldName) + "=" + string.Concat(contents.Select(b => "%" + b.ToString("X2"))));
		}

		/// <summary>The fields as application/x-www-form-urlencoded bytes.</summary>
		public byte[] data {
			get { return Encoding.ASCII.GetBytes(string.Join("&", fields)); }
		}
	}

	/// <summary>A form posted to a URL; it has finished when the constructor returns.</summary>
	public class WWW {
		/// <summary>Posts the form to the URL and waits for the reply.</summary>
		public WWW(string url, WWWForm form) {
			this.url = url;
			try {
				using (WebClient client = new WebClient()) {
					client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					data = Encoding.UTF8.GetString(client.UploadData(url, form.data));
				}
			} catch (Exception e) {
				error = e.Message;
			}
		}

		/// <summary>The URL posted to.</summary>
		public string url { get; private set; }

		/// <summary>The reply's text.</summary>
		public string data { get; private set; }

		/// <summary>Null on success, else what failed.</summary>
		public string error { get; private set; }
	}

	/// <summary>The kinds of GUI event that the library reads.</summary>
	public enum EventType {
		/// <summary>A key was pressed.</summary>
		KeyDown,
		/// <summary>The event was used.</summary>
		Used
	}

	/// <summary>The keys that the library reads.</summary>
	public enum KeyCode {
		/// <summary>The return key.</summary>
		Return
	}

	/// <summary>A GUI event.</summary>
	public class Event {
		/// <summary>The event being handled, set by the host.</summary>
		public static Event current { get; set; }

		/// <summary>The event's kind.</summary>
		public EventType type { get; set; }

		/// <summary>The key of a key event.</summary>
		public KeyCode keyCode { get; set; }

		/// <summary>Marks the event used.</summary>
		public void Use() {
			type = EventType.Used;
		}
	}
}
