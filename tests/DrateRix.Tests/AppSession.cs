using System.Linq;
using System.Text.RegularExpressions;
using DrateRix.Stubs;

namespace DrateRix.Tests;

/// <summary>
/// The app as the device starts it (launcher activity, MainActivity, App), once per test class, with
/// a fresh HOME, against the server stand-in of the collection. Commands are the device's.
/// </summary>
public sealed class AppSession
{
	public string Screen { get; private set; }

	public AppSession() => Restart(newHome: true);

	/// <summary>Starts the app again; with newHome, on an empty phone.</summary>
	public string Restart(bool newHome = false)
	{
		if (newHome)
			ServerFixture.NewHome();
		return Screen = Phone.Start();
	}

	/// <summary>Runs the commands in order, as typed on the device; returns the last screen.</summary>
	public string Do(params string[] commands)
	{
		foreach (var command in commands)
			Screen = Phone.Run(command);
		return Screen;
	}

	/// <summary>Signs in from the first screen (register mode).</summary>
	public string SignIn(string username, string password, bool savePassword = false, string brokerage = "DEMO")
	{
		Do("tap GoToLoginLabel", "type BrokerageEntry " + brokerage, "type UsernameEntry " + username, "type PasswordEntry " + password);
		if (savePassword)
			Do("toggle SavePasswordSwitch");
		return Do("tap LoginButton");
	}

	/// <summary>What the visible screen shows for the element of that name (x:Name), or null.</summary>
	public string Text(string name) => Screen.Split('\n')
		.Select(line => Regex.Match(line, @"^\s*#[\d.]+ \S+ " + Regex.Escape(name) + @"(: (.*))?$"))
		.Where(m => m.Success).Select(m => m.Groups[2].Value).FirstOrDefault();

	/// <summary>The name in brackets of the visible page's title line.</summary>
	public string Page => Regex.Match(Screen, @"^== .* \[(\w+)\] ==", RegexOptions.Multiline).Groups[1].Value;
}
