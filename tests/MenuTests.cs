/*
 * Drives the game's menus with scripted input through Run and checks the text dumps of the screen
 * that each script requests with its screen command. The last test also reads the scene dump.
 */
using System.IO;
using System.Linq;
using Xunit;

public class MenuTests {
	/// <summary>
	/// Runs a single game with the script and keeps only the last screen dump. A test using this
	/// helper therefore sees only the final state of its script.
	/// </summary>
	static string Screen(string script) { return Run.Screens(Run.One(script)).Last(); }

	[Fact]
	public void BootGoesToTheMenu() {
		string screen = Screen("wait 3\nscreen\n");
		// Each name is wrapped as ") name\n", so only a whole button label matches. A text that
		// merely contains "Join" does not.
		foreach (string button in new string[] { "Host", "Join", "Connect to IP", "Credits", "Fullscreen" }) Assert.Contains(") " + button + "\n", screen);
		Assert.Contains("Box (1080,10,190,400) Game settings", screen);
	}

	[Fact]
	public void CreditsShowTheCreditsBox() {
		Assert.Contains("Box (440,110,400,500) --- ROOT ARENA ---", Screen("wait 3\nclick Credits\nwait 1\nscreen\n"));
	}

	[Fact]
	public void HostMenuListsTheModeMapsAndChangesWithTheMode() {
		// screens[0] is dumped right after Host opens. screens[1] is dumped after picking
		// HonourableGentlemen, where the second button and the map preview must switch from Arena
		// to Landing Zone.
		string[] screens = Run.Screens(Run.One("wait 3\nclick Host\nwait 1\nscreen\nclick Deathmatch\nwait 1\nclick HonourableGentlemen\nwait 1\nscreen\n"));
		Assert.Contains("Box (125,5,450,350) Host Game", screens[0]);
		Assert.Contains("Button (140,30,150,20) Deathmatch", screens[0]);
		Assert.Contains("Button (140,80,150,20) Arena", screens[0]);
		Assert.Contains("TextField#0 (130,200,150,20) UnnamedPlayer's game", screens[0]);
		Assert.Contains("Texture (314,5,256,256) arena", screens[0]);
		Assert.Contains("Button (140,80,150,20) Landing Zone", screens[1]);
		Assert.Contains("Texture (314,5,256,256) landingzone", screens[1]);
	}

	[Fact]
	public void SettingsAreSavedAndShownAtTheNextStart() {
		string dir = Run.Temp();
		// The first run stores its settings under dir, and the second run with the same dir must
		// show them. The 31-character nickname comes back cut to its first 24 characters, and
		// 12.34 shows as 12.3. Of Male and Female, the one clicked last is the one kept.
		Run.One("wait 3\nset 0 A nickname of thirty characters\nset 1 0.5\nset 5 12.34\nset 6 true\nset 7 0.25\nclick Male\nwait 1\nclick Female\nwait 1\nclick Join\nwait 1\n", dir);
		string screen = Run.Screens(Run.One("wait 3\nscreen\n", dir)).Last();
		Assert.Contains("TextField#0 (1085,60,180,20) A nickname of thirty cha\n", screen);
		Assert.Contains("Texture (1180,103,64,64) crosshair RGBA(0.500, 1.000, 1.000, 0.700)", screen);
		Assert.Contains("Slider#5 (1085,190,140,12) 12.3\n", screen);
		Assert.Contains("Toggle#6 (1100,203,185,15) True Invert Y-axis", screen);
		Assert.Contains("Button (1085,250,100,20) Female", screen);
		Assert.Contains("Slider#7 (1085,300,180,20) 0.25", screen);
	}

	[Fact]
	public void FullscreenTakesTheCurrentResolution() {
		Assert.StartsWith("1920x1080 fullscreen True", Screen("wait 3\nclick Fullscreen\nwait 1\nscreen\n"));
	}

	[Fact]
	public void MenuWithoutTheBootSceneRestartsTheGame() {
		// The restart message must appear in the output, and the last scene dump must again be the
		// menu with a NetworkedGame object in it.
		string output = Run.One("wait 5\nscene\n", null, "1");
		Assert.Contains("No networked game found, restarting game...", output);
		Assert.StartsWith("scene menu\nNetworkedGame ", Run.Scene(output));
	}
}
