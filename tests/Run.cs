using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The server's port is fixed by the game, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the example program (the start) on scripts of commands, as the README says, and reads what it prints.
static class Run {
	// Hosts a deathmatch on the Arena map; the seeds keep the host at spawn point A (0, 1, -5), facing the joiner
	// at B (0, 1, 5).
	public const string Host = "wait 2\nclick Host\nclick Start Server\nwait 30\n";
	public const string Join = "wait 60\nclick Connect to IP\nwait 1\nset 0 127.0.0.1\nclick Connect\nwait 60\n";

	// Picks a weapon in the in-game menu, then suicides to respawn with it three seconds later.
	public static string Arm(string weapon) { return "key Escape\nwait 1\nclick Dagger\nwait 1\nclick " + weapon + "\nwait 1\nkey Escape\nkey K\nwait 190\n"; }

	public static string Temp() {
		string dir = Path.Combine(Path.GetTempPath(), "arena-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	static Task<string> Start(string script, string dir, string prefs, int seed, string args) {
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" " + args) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
		};
		start.Environment["STANDIN_PLAYERPREFS"] = Path.Combine(dir, prefs);
		start.Environment["STANDIN_MASTERSERVER"] = Path.Combine(dir, "hosts.txt");
		start.Environment["STANDIN_SEED"] = seed.ToString();
		Process p = Process.Start(start);
		p.ErrorDataReceived += (s, e) => {};
		p.BeginErrorReadLine();
		p.StandardInput.Write(script);
		p.StandardInput.Close();
		return Task.Run(() => {
			string output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000), "the program did not end");
			return output;
		});
	}

	public static string One(string script, string dir = null, string args = "") {
		return Start(script, dir ?? Temp(), "prefs.txt", 1, args).Result;
	}

	// The host and joiners at once, each with its own settings and name (Host, Joiner, Third); the seeds keep the
	// joiner at B and the third player at A.
	public static string[] Many(params string[] scripts) {
		string dir = Temp();
		string[] names = { "Host", "Joiner", "Third" };
		int[] seeds = { 9, 6, 18 };
		Task<string>[] runs = new Task<string>[scripts.Length];
		for (int i = 0; i < scripts.Length; i++) {
			File.WriteAllText(Path.Combine(dir, names[i] + ".txt"), "PlayerName\t" + names[i] + "\n");
			runs[i] = Start(scripts[i], dir, names[i] + ".txt", seeds[i], "");
		}
		return runs.Select(t => t.Result).ToArray();
	}

	// The screens printed, in order.
	public static string[] Screens(string output) {
		return Regex.Split(output, "(?m)^screen ").Skip(1).Select(s => s.Substring(0, s.IndexOf("\nscene ") < 0 ? s.Length : s.IndexOf("\nscene "))).ToArray();
	}

	public static string Scene(string output) { return output.Substring(output.LastIndexOf("scene ")); }

	// The local player's health, from the width of its health bar.
	public static int Health(string screen) {
		Match m = Regex.Matches(screen, @"Texture \(445,685,([0-9.]+),20\)").Last();
		return (int)Math.Round(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) / 3.9f);
	}

	// The position of an object that `scene` printed, by the end of its path.
	public static float[] Position(string scene, string path) {
		Match m = Regex.Match(scene, Regex.Escape(path) + @" \(([-0-9.]+), ([-0-9.]+), ([-0-9.]+)\)");
		Assert.True(m.Success, path + " not in the scene");
		return new float[] { F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value) };
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
}
