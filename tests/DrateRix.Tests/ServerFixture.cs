using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using DrateRix.Droid;
using DrateRix.Droid.Helpers;
using DrateRix.Server;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DrateRix.Tests;

/// <summary>
/// The server stand-in, started in the test process on a free loopback port (DRATERIX_SERVICES_URL
/// points at it), and a fresh HOME for the phone's files. Shared by every test class of the collection.
/// </summary>
public sealed class ServerFixture : IDisposable
{
	readonly WebApplication _server;

	/// <summary>The server's address, ending in "/".</summary>
	public string Url { get; }

	public ServerFixture()
	{
		NewHome();
		_server = ServerApp.Start("http://127.0.0.1:0");
		Url = _server.Urls.First().TrimEnd('/') + "/";
		Environment.SetEnvironmentVariable("DRATERIX_SERVICES_URL", Url);
		// The fixed eClient host of the product actions reaches this server, as http_proxy does on the device.
		HttpClient.DefaultProxy = new WebProxy(Url, true);

		// The platform and the services the phone has at start (SQLite by its Dependency attribute,
		// the rest as MainActivity registers them), for tests that use the app's code without the phone.
		Forms.Init(new MainActivity(), null);
		DependencyService.Register<SQLiteServiceDroid>();
		DependencyService.Register<FileServiceDroid>();
		typeof(DependencyService).GetMethods().First(x => x.Name == "Register" && x.GetGenericArguments().Length == 1)
			.MakeGenericMethod(typeof(FileServiceDroid).Assembly.GetType("DrateRix.Droid.Helpers.ImageServiceDroid")).Invoke(null, null);
	}

	/// <summary>Points HOME at a fresh temporary folder: an empty store and settings.</summary>
	public static string NewHome()
	{
		var home = Directory.CreateTempSubdirectory("draterix-").FullName;
		Environment.SetEnvironmentVariable("HOME", home);
		// The personal folder (SpecialFolder.MyDocuments, where the store lives) is HOME, as the phone sets it.
		var dirs = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? Path.Combine(home, ".config"), "user-dirs.dirs");
		if (!File.Exists(dirs))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(dirs));
			File.WriteAllText(dirs, "XDG_DOCUMENTS_DIR=\"$HOME/.\"\n");
		}
		return home;
	}

	public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
}

[CollectionDefinition(Name)]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
	public const string Name = "Server";
}
