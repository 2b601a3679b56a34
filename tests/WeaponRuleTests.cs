/*
 * Counts impacts or projectiles in each scene dump, or reads the joiner's health, to pin down
 * per-weapon timing. This covers magazine size and reloads, shot cooldown, charge time, overheat,
 * shuriken focus, a grenade keeping the strafe speed, and the charged punch landing once.
 */
using System.Linq;
using Xunit;

// The rules the weapons rest on: reloads, cooldowns, charge, overheat, focus, the grenade's sideways speed and the
// charged punch.
public class WeaponRuleTests {
	/// <summary>
	/// Down and Up nudge the mouse Y axis for one frame to tilt the aim down or up. Click holds
	/// fire for one frame and then waits one more.
	/// </summary>
	const string Down = "axis Mouse Y -10\nwait 1\naxis Mouse Y 0\n";
	const string Up = "axis Mouse Y 10\nwait 1\naxis Mouse Y 0\n";
	const string Click = "hold Fire1\nwait 1\nrelease Fire1\nwait 1\n";

	static int[] Count(string output, string name) {
		// Returns one count per scene dump, in order, of lines starting with the name's clone
		// prefix. The text before the first dump is skipped.
		return output.Split("scene arena").Skip(1).Select(s => s.Split('\n').Count(l => l.StartsWith(name + "(Clone) "))).ToArray();
	}

	[Fact]
	public void RevolverReloadsOnAnEmptyTriggerAndStenAfterTwentyFiveRounds() {
		string revolver = Run.One(Run.Host + Run.Arm("Revolver") + Down + string.Concat(Enumerable.Repeat(Click, 7)) + "scene\nwait 190\n" + Click + "scene\nhold Reload\nwait 1\nrelease Reload\nwait 30\n" + Click + "scene\n");
		// Seven clicks give six impacts, and one click after the 190-frame wait makes seven. After
		// pressing Reload and waiting 30 frames, a further click adds none.
		Assert.Equal(new int[] { 6, 7, 7 }, Count(revolver, "BulletImpact"));
		string sten = Run.One(Run.Host + Run.Arm("Sten") + Down + "hold Fire1\nwait 120\nscene\nwait 300\nscene\n");
		int[] rounds = Count(sten, "BulletImpact");
		// Holding fire for 120 frames gives exactly 25 impacts, and 300 frames later there are
		// more.
		Assert.Equal(25, rounds[0]);
		Assert.True(rounds[1] > 25);
	}

	[Fact]
	public void DisintegratorWaitsTwoAndAHalfSecondsBetweenShots() {
		string output = Run.One(Run.Host + Run.Arm("Disintegrator") + Up + Click + "wait 100\n" + Click + "scene\nwait 60\n" + Click + "scene\n");
		// A click 100 frames after the first shot fires nothing, and one 60 frames after that
		// fires the second projectile.
		Assert.Equal(new int[] { 1, 2 }, Count(output, "DisintegratorProjectile"));
	}

	[Fact]
	public void DiscChargesInASecond() {
		string output = Run.One(Run.Host + Run.Arm("DiscGun") + "hold Fire1\nwait 20\nscene\nwait 60\nscene\n");
		// While fire is held, no disc has left after 20 frames, but one has after 80.
		Assert.Equal(new int[] { 0, 1 }, Count(output, "DiscProjectile"));
	}

	[Fact]
	public void HammerHeadOverheatsAfterThreeBursts() {
		string bursts = string.Concat(Enumerable.Repeat("hold Fire1\nwait 2\nrelease Fire1\nwait 70\n", 4));
		string[] o = Run.Many(Run.Host + Run.Arm("HammerHead") + bursts + "wait 60\n", Run.Join + "wait 460\nscreen\n");
		// Four bursts 72 frames apart leave the joiner at 10. At 30 per centre beam, that is three
		// hits totalling 90, so the fourth burst does no damage.
		Assert.Equal(10, Run.Health(Run.Screens(o[1]).Last()));
	}

	[Fact]
	public void ShurikenBurstGrowsWithTheFocusOfHits() {
		string burst = "hold Fire2\nwait 2\nrelease Fire2\nscene\n";
		string[] o = Run.Many(Run.Host + Run.Arm("Shuriken") + burst + "wait 92\n" + burst + "wait 60\n", Run.Join + "wait 350\n");
		int[] stars = Count(o[0], "ShurikenProjectile");
		Assert.Equal(3, stars[0]);
		// The first alt-fire burst throws three stars. The second, after those reach the joiner,
		// throws between four and ten.
		Assert.InRange(stars[1], 4, 10);
	}

	[Fact]
	public void GrenadeKeepsTheShootersSidewaysSpeed() {
		string scene = Run.Scene(Run.One(Run.Host + Run.Arm("NadeLauncher") + "axis Horizontal 1\nwait 30\n" + Click + "wait 20\nscene\n"));
		float player = Run.Position(scene, "\nPlayer(Clone)")[0], nade = Run.Position(scene, "\nNadeProjectile(Clone)")[0];
		// After 30 frames of strafing the player is past x = 5. Twenty frames after launch the
		// grenade must not trail the player by a unit or more.
		Assert.True(player > 5f && nade > player - 1f, "player " + player + ", grenade " + nade);
	}

	[Fact]
	public void ChargingPunchHurts11OnceWithThreePlayers() {
		string[] o = Run.Many(Run.Host + Run.Arm("ImpactRammer") + "axis Vertical 1\nwait 52\naxis Vertical 0\nwait 40\nhold Fire2\nwait 10\nhold Fire1\nwait 2\nrelease Fire1\nwait 60\n",
			Run.Join + "wait 280\nscreen\n", Run.Join + "wait 280\n");
		// With a second joiner present, the first joiner still loses 11 only once, going from 100
		// to 89.
		Assert.Equal(89, Run.Health(Run.Screens(o[1]).Last()));
	}
}
