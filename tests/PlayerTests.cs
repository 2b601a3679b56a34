/*
 * Runs a host and a joiner side by side on scripted input, then checks their scene dumps and
 * screens. The checks cover spawn points and daggers, movement mirrored across the network,
 * suicide with a ragdoll and respawn, and revolver damage and kills in both directions. Each test
 * passes one script per program to Run.Many and reads the outputs back by index, host first,
 * joiner second.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests {
	/// <summary>
	/// Counts scene lines for a dagger held under a player's weapon parent, which gives one per
	/// living player. The trailing space after the name leaves out lines for the dagger's own
	/// children.
	/// </summary>
	static int Daggers(string scene) { return scene.Split('\n').Count(l => l.StartsWith("Player(Clone)/Camera/WeaponParent/Dagger(Clone) ")); }

	[Fact]
	public void PlayersSpawnAtSpawnPointsWithTheirWeaponInBothPrograms() {
		string[] o = Run.Many(Run.Host + "wait 200\nscene\n", Run.Join + "screen\nscene\nwait 150\n");
		string screen = Run.Screens(o[1]).Last();
		Assert.Equal(100, Run.Health(screen));
		Assert.Contains("Texture (624,344,32,32) crosshair", screen);
		foreach (string output in o) {
			string scene = Run.Scene(output);
			// The two spawn points sit five units either side of the origin on z, and each program
			// must show both players there.
			Assert.Contains("\nPlayer(Clone) (0.00, 1.00, 5.00)\n", scene);
			Assert.Contains("\nPlayer(Clone) (0.00, 1.00, -5.00)\n", scene);
			Assert.Equal(2, Daggers(scene));
		}
	}

	[Fact]
	public void MovesAreFollowedInTheOtherProgram() {
		string[] o = Run.Many(Run.Host + "wait 190\nscene\nwait 100\n", Run.Join + "axis Vertical 1\nwait 30\naxis Vertical 0\nwait 40\nscene\nhold Jump\nwait 10\nrelease Jump\nscene\nwait 100\n");
		// Splitting on the scene header drops the text before the first dump, so joiner[0] is the
		// dump after the walk and joiner[1] the one taken during the jump.
		string[] joiner = o[1].Split("scene arena").Skip(1).ToArray();
		float[] walked = Run.Position(joiner[0], "\nPlayer(Clone)");
		Assert.True(walked[2] < 1f, "walked to " + walked[2]);
		Assert.True(Run.Position(joiner[1], "\nPlayer(Clone)")[1] > 1.5f, "no jump");
		// The host's own player stays at the z = -5 spawn, so removing its line leaves the
		// joiner's copy as the first player found. That copy must lie within 0.3 of where the
		// joiner walked.
		float[] copy = Run.Position(Run.Scene(o[0]).Replace("\nPlayer(Clone) (0.00, 1.00, -5.00)", ""), "\nPlayer(Clone)");
		Assert.True(Math.Abs(copy[2] - walked[2]) < 0.3f, "the copy is at " + copy[2] + ", the player at " + walked[2]);
	}

	[Fact]
	public void SuicideShowsTheRagdollAndRespawns() {
		string[] o = Run.Many(Run.Host + "wait 150\nscreen\n", Run.Join + "key K\nwait 10\nscene\nwait 180\nscreen\nscene\n");
		// The kill-feed line starting at x 5, y 515 on the host's last screen must end with the
		// suicide message, with "Unknown" where a weapon name goes.
		Assert.EndsWith("Joiner suicided (Unknown)", Run.Screens(o[0]).Last().Split('\n').Last(l => l.StartsWith("Label (5,515")));
		string[] scenes = o[1].Split("scene arena");
		Assert.Contains("\nRagdoll(Clone) (0.00, 1.00, 5.00)", scenes[1]);
		Assert.Contains("\nSpectatorCamera(Clone) ", scenes[1]);
		// Ten frames after the suicide only the host holds a dagger, and after the 180-frame wait
		// both do again.
		Assert.Equal(1, Daggers(scenes[1]));
		Assert.Equal(2, Daggers(scenes[2]));
		Assert.Equal(100, Run.Health(Run.Screens(o[1]).Last()));
	}

	[Fact]
	public void DamageAndKill() {
		string fire = "hold Fire1\nwait 2\nrelease Fire1\n";
		// The first shot leaves the joiner at 48 and the second, 30 frames later, kills. After the
		// 240-frame wait the joiner has respawned at full health.
		string[] o = Run.Many(Run.Host + Run.Arm("Revolver") + fire + "screen\nwait 30\n" + fire + "wait 10\nscreen\nwait 200\n", Run.Join + "wait 125\nscreen\nwait 240\nscreen\n");
		string[] host = Run.Screens(o[0]), joiner = Run.Screens(o[1]);
		Assert.Contains(" hitIndicatorTexture", host[0]);
		Assert.Contains(") Killed Joiner\n", host[1]);
		Assert.Contains("Host killed Joiner (Revolver)", host[1]);
		Assert.Equal(48, Run.Health(joiner[0]));
		Assert.Contains(" damageIndicator", joiner[0]);
		// The registered kill ends in 52, matching the drop from 100 to 48 that one revolver hit
		// causes.
		Assert.Contains("WWW http://stats.example/stats/register/kill/Revolver/Host/Joiner/52\n", o[1]);
		Assert.Equal(100, Run.Health(joiner[1]));
	}

	[Fact]
	public void JoinerHurtsAndKillsAPlayerWhoSpawnedBeforeTheJoin() {
		string fire = "hold Fire1\nwait 2\nrelease Fire1\n";
		// Here the joiner fires, so the host's player spawned before the join. The host's
		// 310-frame wait puts its screen after the first hit.
		string[] o = Run.Many(Run.Host + "wait 310\nscreen\nwait 200\n", Run.Join + Run.Arm("Revolver") + fire + "wait 60\n" + fire + "wait 10\nscreen\n");
		Assert.Equal(48, Run.Health(Run.Screens(o[0]).Last()));
		Assert.Contains("WWW http://stats.example/stats/register/kill/Revolver/Joiner/Host/52\n", o[0]);
		Assert.Contains("Joiner killed Host (Revolver)", Run.Screens(o[1]).Last());
	}
}
