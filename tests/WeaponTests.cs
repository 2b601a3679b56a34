/*
 * Arms the host with each weapon, aims it at the joiner and reads the joiner's health from its
 * last screen. Each expected value is 100 minus the damage in the test's name.
 */
using System.Linq;
using Xunit;

// Each weapon against the other player: the host at A fires toward the joiner at B, ten units ahead; the
// joiner's health bar tells the damage.
public class WeaponTests {
	const string Fire = "hold Fire1\nwait 2\nrelease Fire1\n";
	/// <summary>
	/// Walking forward for 52 frames and then standing for 40 brings the host close before the
	/// dagger or rammer strikes.
	/// </summary>
	const string Close = "axis Vertical 1\nwait 52\naxis Vertical 0\nwait 40\n";

	static int JoinerHealth(string hostScript, int frames = 200) {
		// The host waits 150 frames after its script, so it stays in the game until the joiner
		// dumps its screen after the given number of frames.
		string[] o = Run.Many(Run.Host + hostScript + "wait 150\n", Run.Join + "wait " + frames + "\nscreen\n");
		return Run.Health(Run.Screens(o[1]).Last());
	}

	[Fact]
	public void DaggerSwipeHurts40() {
		Assert.Equal(60, JoinerHealth(Close + Fire, 60));
	}

	[Fact]
	public void DiscHurts50() {
		Assert.Equal(50, JoinerHealth(Run.Arm("DiscGun") + "wait 60\n" + Fire, 300));
	}

	[Fact]
	public void DisintegratorKills() {
		string[] o = Run.Many(Run.Host + Run.Arm("Disintegrator") + Fire + "wait 150\n", Run.Join + "wait 200\n");
		// The registered kill carries 1000, far above the 100 health a player spawns with, so one
		// hit kills.
		Assert.Contains("WWW http://stats.example/stats/register/kill/Disintegrator/Host/Joiner/1000", o[1]);
	}

	[Fact]
	public void HammerHeadCentreBeamHurts30() {
		Assert.Equal(70, JoinerHealth(Run.Arm("HammerHead") + Fire));
	}

	[Fact]
	public void ImpactRammerPunchHurts35() {
		Assert.Equal(65, JoinerHealth(Run.Arm("ImpactRammer") + Close + Fire));
	}

	[Fact]
	public void JavelinThrowHurts70() {
		Assert.Equal(30, JoinerHealth(Run.Arm("Javelin") + "hold Fire2\nwait 40\nrelease Fire2\n"));
	}

	[Fact]
	public void GrenadeBurstHurts60() {
		// A one-frame downward nudge of the mouse Y axis tilts the launcher before the shot.
		Assert.Equal(40, JoinerHealth(Run.Arm("NadeLauncher") + "axis Mouse Y -1\nwait 1\naxis Mouse Y 0\n" + Fire));
	}

	[Fact]
	public void RailgunHurts20() {
		Assert.Equal(80, JoinerHealth(Run.Arm("Railgun") + Fire));
	}

	[Fact]
	public void RevolverHurts52() {
		Assert.Equal(48, JoinerHealth(Run.Arm("Revolver") + Fire));
	}

	[Fact]
	public void ShurikenStarHurts15() {
		Assert.Equal(85, JoinerHealth(Run.Arm("Shuriken") + Fire));
	}

	[Fact]
	public void StenRoundHurts30() {
		// A one-frame hold fires a single round, so the drop from 100 to 70 is one round's damage.
		Assert.Equal(70, JoinerHealth(Run.Arm("Sten") + "hold Fire1\nwait 1\nrelease Fire1\n"));
	}
}
