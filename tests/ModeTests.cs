/*
 * Plays host and joiner scripts side by side through Run.Many. It then compares player positions,
 * the hidden or shown markers and scoreboard labels read from each side's scene and screen dumps.
 */
using System;
using System.Linq;
using Xunit;

// Buffs, the two game modes and the alloy.
public class ModeTests {
	/// <summary>
	/// Hosts a HonourableGentlemen game: it opens Host, picks Deathmatch and then
	/// HonourableGentlemen, and starts the server. NetworkTests reuses this script too.
	/// </summary>
	public const string Gentlemen = "wait 2\nclick Host\nclick Deathmatch\nwait 1\nclick HonourableGentlemen\nwait 1\nclick Start Server\nwait 30\n";

	static string Score(string screen, string name) {
		string[] lines = screen.Split('\n');
		// Finds the name label in the player column (x 400, width 300) and returns the last word
		// of the next line, which is the score. For example, "Label (400,183,300,20) Host"
		// followed by "Label (690,183,300,20) -1" gives "-1". If no such label exists, FindIndex
		// gives -1 and the first line's last word comes back instead.
		return lines[Array.FindIndex(lines, l => l.EndsWith(",300,20) " + name) && l.StartsWith("Label (400,")) + 1].Split(' ').Last();
	}

	[Fact]
	public void SlowedPlayerWalksSlowerInItsOwnProgramUntilItEnds() {
		string walk = "axis Vertical 1\nwait 30\naxis Vertical 0\nwait 30\nscene\n";
		string[] o = Run.Many(Run.Host + Run.Arm("HammerHead") + "hold Fire1\nwait 2\nrelease Fire1\nwait 300\n", Run.Join + "wait 150\n" + walk + "wait 150\n" + walk);
		// Each dump after "scene arena" gives the joiner's z. The joiner starts at z 5, so the
		// first walk covers 5 - z[0] and the second covers z[0] - z[1]. With slowed 1.2 and normal
		// 3, 1.2 is below 1.8, so the test passes.
		float[] z = o[1].Split("scene arena").Skip(1).Select(s => Run.Position(s, "\nPlayer(Clone)")[2]).ToArray();
		float slowed = 5f - z[0], normal = z[0] - z[1];
		Assert.True(slowed < 0.6f * normal, "slowed " + slowed + ", then " + normal);
	}

	[Fact]
	public void CloakHidesTheHolderUntilTheStabThatBreaksItDealsDouble() {
		string[] o = Run.Many(Run.Host + "wait 191\naxis Vertical 1\nwait 52\naxis Vertical 0\nwait 40\nhold Fire2\nwait 2\nrelease Fire2\nwait 60\nhold Fire1\nwait 2\nrelease Fire1\nwait 200\n",
			Run.Join + "wait 245\nscene\nwait 60\nscreen\nscene\nwait 60\n");
		// scenes[0] is the text before the first dump. scenes[1] is taken while the holder is
		// cloaked, so body and dagger must be marked hidden. scenes[2] is taken after the stab,
		// when both must be shown again.
		string[] scenes = o[1].Split("scene arena");
		Assert.Matches(@"\nPlayer\(Clone\)/Body \([^)]*\) hidden", scenes[1]);
		Assert.Matches(@"\nPlayer\(Clone\)/Camera/WeaponParent/Dagger\(Clone\) \([^)]*\) hidden", scenes[1]);
		Assert.DoesNotMatch(@"\nPlayer\(Clone\)/Body \([^)]*\) hidden", scenes[2]);
		Assert.DoesNotMatch(@"\nPlayer\(Clone\)/Camera/WeaponParent/Dagger\(Clone\) \([^)]*\) hidden", scenes[2]);
		Assert.Equal(20, Run.Health(Run.Screens(o[1]).Last()));
	}

	[Fact]
	public void DeathmatchShowsItsScoreboardPanelOnTab() {
		// The scoreboard box has an empty title, so the line ends right after the box's rectangle.
		Assert.Contains("Box (390,160,500,400) \n", Run.Screens(Run.One(Run.Host + "hold Tab\nwait 1\nscreen\n")).Last());
	}

	[Fact]
	public void GentlemenHostKeepsScoresForEveryoneAlsoLateJoiners() {
		string fire = "hold Fire1\nwait 2\nrelease Fire1\nwait 30\n";
		string[] o = Run.Many(Gentlemen + Run.Arm("Revolver") + fire + fire + "hold Tab\nwait 1\nscreen\nwait 100\n", Run.Join + "hold Tab\nwait 1\nscreen\nwait 150\nscreen\n");
		// On the joiner's first dump the host stands at -1 and the joiner at 0. A later joiner
		// dump and the host's own last dump must both show the host at 0.
		string[] joiner = Run.Screens(o[1]);
		Assert.Contains("Label (400,163,300,20) Player\nLabel (690,163,300,20) Score", joiner[0]);
		Assert.Equal("-1", Score(joiner[0], "Host"));
		Assert.Equal("0", Score(joiner[0], "Joiner"));
		Assert.Equal("0", Score(joiner[1], "Host"));
		Assert.Equal("0", Score(Run.Screens(o[0]).Last(), "Host"));
	}

	[Fact]
	public void VtolLandsOnTheZoneAndLeavesWhenTheRoundEnds() {
		string output = Run.One(Gentlemen + "hold P\nwait 140\nscene\nwait 250\nscene\n");
		// After the first wait the VTOL must stand on the zone at (0, 0, 20). After the second
		// wait it must have moved to (60, 40, 20).
		string[] scenes = output.Split("scene landingzone");
		Assert.Contains("\nVTOL(Clone) (0.00, 0.00, 20.00)", scenes[1]);
		Assert.Contains("\nVTOL(Clone) (60.00, 40.00, 20.00)", scenes[2]);
	}

	[Fact]
	public void AlloyIsPickedUpAndDroppedWhereItsCarrierDied() {
		string[] o = Run.Many(Gentlemen + "wait 150\naxis Horizontal 1\nwait 20\naxis Horizontal 0\nwait 30\nscene\nkey K\nwait 5\nscene\nwait 100\n", Run.Join + "wait 100\nscene\nwait 40\nscene\nwait 60\n");
		// Both the host's and the joiner's outputs must agree. In scenes[1] the alloy model is
		// hidden because it is carried. In scenes[2] it is shown, at an x within 0.1 of the dead
		// carrier's x.
		foreach (string output in o) {
			string[] scenes = output.Split("scene landingzone");
			Assert.Matches(@"\nAlloy/Model \([^)]*\) hidden", scenes[1]);
			// The spawn coordinates (0.00, 1.00, 5.00) are cut out first, so they cannot be read
			// as the dead player's position.
			float[] dead = Run.Position(scenes[2].Replace("(0.00, 1.00, 5.00)", ""), "\nPlayer(Clone)");
			Assert.Matches(@"\nAlloy/Model \([^)]*\) shown", scenes[2]);
			Assert.InRange(Run.Position(scenes[2], "\nAlloy")[0] - dead[0], -0.1f, 0.1f);
		}
	}
}
