/*
 * Plays host and joiner scripts together through Run.Many and checks hosting, the server list,
 * joining by address, chat, the in-game menu and leaving. The checks read the chat label and scene
 * dumps.
 */
using System.Linq;
using Xunit;

public class NetworkTests {
	/// <summary>
	/// Takes the last chat label and drops its 22-character prefix "Label (5,515,300,200) ".
	/// Messages inside it are joined by a literal backslash-n, which the assertions write as "\\n".
	/// </summary>
	static string Chat(string screen) { return screen.Split('\n').Last(l => l.StartsWith("Label (5,515,300,200) ")).Substring(22); }

	[Fact]
	public void HostingLoadsTheMapAndSpawnsThePlayer() {
		string output = Run.One(Run.Host + "screen\nscene\n");
		string screen = Run.Screens(output).Last();
		Assert.Equal("Server registered on master server list.\\nUnnamedPlayer joined the game.", Chat(screen));
		Assert.DoesNotContain(") Host\n", screen);
		string scene = Run.Scene(output);
		Assert.StartsWith("scene arena\n", scene);
		Assert.Contains("\nDeathmatch(Clone) ", scene);
		// The host spawns at z -5, while the joiner spawns at z 5, as checked in
		// JoiningFromTheList.
		Assert.Contains("\nPlayer(Clone) (0.00, 1.00, -5.00)", scene);
	}

	[Fact]
	public void JoiningFromTheList() {
		string[] o = Run.Many(Run.Host + "wait 200\nscreen\n", "wait 60\nclick Join\nwait 2\nscreen\nclick Host's game | Deathmatch @ Arena\nwait 100\nscreen\nscene\nwait 150\n");
		string[] screens = Run.Screens(o[1]);
		Assert.Contains("Button (130,10,400,20) Host's game | Deathmatch @ Arena", screens[0]);
		// The joiner sees its own join message before the host's.
		Assert.Equal("Joiner joined the game.\\nHost joined the game.", Chat(screens[1]));
		Assert.Contains("\nPlayer(Clone) (0.00, 1.00, 5.00)", Run.Scene(o[1]));
		Assert.EndsWith("Joiner joined the game.", Chat(Run.Screens(o[0]).Last()));
	}

	[Fact]
	public void ListNamesTheMapFromTheHostsOwnMode() {
		string[] o = Run.Many(ModeTests.Gentlemen + "wait 200\n", "wait 60\nclick Join\nwait 2\nscreen\n");
		// The list entry names the host's mode, HonourableGentlemen, and that mode's map, Landing
		// Zone.
		Assert.Contains("Button (130,10,400,20) Host's game | HonourableGentlemen @ Landing Zone", Run.Screens(o[1])[0]);
	}

	[Theory]
	[InlineData("127.0.0.1")]
	[InlineData("127.0.0.1:25002")]
	public void ConnectingToAnAddress(string address) {
		// Both the bare address and the one with a port must connect.
		string[] o = Run.Many(Run.Host + "wait 200\n", "wait 60\nclick Connect to IP\nwait 1\nset 0 " + address + "\nclick Connect\nwait 100\nscreen\n");
		Assert.Equal("Joiner joined the game.\\nHost joined the game.", Chat(Run.Screens(o[1]).Last()));
	}

	[Fact]
	public void DebugKeysHostAloneAndJoinTheSetAddress() {
		string[] o = Run.Many("wait 2\nkey H\nkey D\nwait 30\nscreen\nscene\nwait 150\n", "wait 60\nkey J\nkey D\nwait 60\nscreen\n");
		Assert.Equal("Host joined the game.", Chat(Run.Screens(o[0]).Last()));
		Assert.Contains("/WeaponParent/Railgun(Clone) ", Run.Scene(o[0]));
		Assert.Equal("Joiner joined the game.\\nHost joined the game.", Chat(Run.Screens(o[1]).Last()));
	}

	[Fact]
	public void ChatSendsNonEmptyMessages() {
		// The joiner presses Return three times before typing hello and once after it. The host's
		// chat must end with "Joiner: hello" right after the join line, so nothing was sent for
		// the empty entries.
		string[] o = Run.Many(Run.Host + "wait 220\nscreen\n", Run.Join + "key Return\nwait 1\nkey Return\nwait 1\nkey Return\nwait 1\nset 0 hello\nwait 1\nkey Return\nwait 1\nscreen\nwait 150\n");
		Assert.EndsWith("Joiner joined the game.\\nJoiner: hello", Chat(Run.Screens(o[0]).Last()));
		// Enter sends and closes the entry.
		Assert.DoesNotContain("TextField#0 (5,490,300,20)", Run.Screens(o[1]).Last());
	}

	[Fact]
	public void InGameMenuSavesSettingsAndPicksTheNextWeapon() {
		string output = Run.One(Run.Host + "key Escape\nwait 1\nscreen\nclick Return to game\nwait 1\nscreen\nkey Escape\nwait 1\nset 5 20\nclick Dagger\nwait 1\nclick Revolver\nwait 1\nkey Escape\nkey K\nwait 190\n"
			+ "axis Mouse X 4.5\nwait 1\naxis Mouse X 0\naxis Vertical 1\nwait 30\nscene\n");
		string[] screens = Run.Screens(output);
		Assert.Contains(") Return to game\n", screens[0]);
		Assert.Contains("Button (540,10,200,20) Dagger", screens[0]);
		Assert.DoesNotContain(") Return to game\n", screens[1]);
		string scene = Run.Scene(output);
		Assert.Contains("/WeaponParent/Revolver(Clone) ", scene);
		float[] position = Run.Position(scene, "\nPlayer(Clone)");
		// The Mouse X input followed by walking must carry the player past x 3 while z stays
		// within 0.1 of -5.
		Assert.True(position[0] > 3f && position[2] > -5.1f && position[2] < -4.9f, string.Join(", ", position));
	}

	[Fact]
	public void LeavingReturnsToTheMenuAndEndingLeavesTheList() {
		string[] o = Run.Many(Run.Host + "wait 240\nscreen\nscene\nkey Escape\nwait 1\nclick Disconnect\nwait 30\n",
			Run.Join + "key Escape\nwait 1\nclick Disconnect\nwait 10\nscreen\nscene\nwait 200\nclick Join\nwait 2\nscreen\n");
		// joiner[0] is the menu after disconnecting. joiner[1] is the server list after the host
		// has also left, and it must no longer show the host's game.
		string[] joiner = Run.Screens(o[1]);
		Assert.Contains(") Host\n", joiner[0]);
		Assert.DoesNotContain("Player(Clone)", o[1].Substring(o[1].IndexOf("scene menu")));
		Assert.DoesNotContain("Host's game", joiner[1]);
		Assert.EndsWith("Joiner disconnected", Chat(Run.Screens(o[0]).Last()));
		// Exactly one Player(Clone) must remain in the host's scene, so the joiner's player was
		// removed.
		Assert.Single(Run.Scene(o[0]).Split('\n'), l => l.StartsWith("Player(Clone) "));
	}
}
