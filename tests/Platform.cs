using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MelbeTix;
using MelbeTix.Server;
using UnityEngine;
using Xunit;

// The server stand-in in-process on a free loopback port, which basePath.txt in Application.dataPath points at.
public abstract class Platform {
	protected static readonly string Base;
	protected static readonly string DataPath;
	protected static readonly GameServer Server;

	static Platform() {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop();
		Base = "http://127.0.0.1:" + port + "/";
		Server = new GameServer(port);
		Application.dataPath = DataPath = Folder(Base);
	}

	// A new folder whose basePath.txt holds the address.
	protected static string Folder(string basePath) {
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "basePath.txt"), basePath);
		return folder;
	}

	protected static MuseResponse Call(WWW www) {
		return MuseResponse.Handle(www);
	}

	protected static bool Start() {
		return SolraLio.InitializeHandler(Call(SolraLio.Initialize("sky-race-key", "sky-race-secret")));
	}

	protected static void SignIn(string name, string password) {
		Start();
		Assert.True(SolraLio.LoginHandler(Call(SolraLio.Login(name, password))));
	}

	// What the hosting page receives while the action runs in the player.
	protected static string Page(RuntimePlatform platform, Action action) {
		StringWriter page = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(page);
		Application.platform = platform;
		try {
			action();
		} finally {
			Console.SetOut(console);
			Application.platform = RuntimePlatform.LinuxPlayer;
		}
		return page.ToString();
	}
}
