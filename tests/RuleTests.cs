/*
 * Checks rules that run without a networked game: the ends and midpoint of a three-node Bezier
 * curve, a second Slow replacing the time left instead of stacking, and WeaponCleanupHack removing
 * weapons that have no WeaponParent some frames after a level load.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Rules with no frame loop, or a short one, run here in the test process.
public class RuleTests {
	[Fact]
	public void BezierCurveRunsFromTheFirstNodeToTheLast() {
		List<BezierNode> nodes = new List<BezierNode> { BezierNode.FromPosition(new Vector3(0, 0, 0)), BezierNode.FromPosition(new Vector3(1, 2, 0)), BezierNode.FromPosition(new Vector3(2, 0, 4)) };
		BezierCurve curve = new BezierCurve(3, nodes);
		Assert.Equal(new Vector3(0, 0, 0), curve.Get(0f).ToPosition());
		// With three nodes at t = 0.5 the weights are 0.25, 0.5 and 0.25, so (0,0,0)·0.25 +
		// (1,2,0)·0.5 + (2,0,4)·0.25 = (1,1,1).
		Assert.Equal(new Vector3(1, 1, 1), curve.Get(0.5f).ToPosition());
		Assert.Equal(new Vector3(2, 0, 4), curve.Get(1f).ToPosition());
	}

	[Fact]
	public void SecondSlowResetsTheTimeLeftAndIsNotStacked() {
		PlayerInput player = new GameObject("player").AddComponent<PlayerInput>();
		player.motor = player.gameObject.AddComponent<CharacterMotor>();
		Slow first = new Slow(player, 0f, 0.5f, 2f);
		player.AddBuff(first);
		player.AddBuff(new Slow(player, 0f, 0.5f, 5f));
		// A longer second Slow raises the first one's timeLeft to 5. A shorter third one leaves it
		// at 5, and just one Slow stays, at index 0.
		Assert.Equal(5f, first.timeLeft);
		player.AddBuff(new Slow(player, 0f, 0.5f, 1f));
		Assert.Equal(5f, first.timeLeft);
		Assert.Equal(0, player.GetBuffIndex(Buff.Type.Slow));
		Assert.False(player.HasBuff(Buff.Type.Invisibility));
	}

	[Fact]
	public void WeaponCleanupHackRemovesWeaponsWithoutAHolderAfterALevelLoad() {
		Weapon floating = null, held = null;
		Engine.RegisterScene("cleanup", () => {
			new GameObject("hack").AddComponent<WeaponCleanupHack>();
			floating = new GameObject("floating").AddComponent<Weapon>();
			held = new GameObject("held").AddComponent<Weapon>();
			held.weaponParent = new GameObject("parent").AddComponent<WeaponParent>();
		});
		Application.LoadLevel("cleanup");
		// Seventy frames give the hack time to act after the load. A destroyed component compares
		// equal to null through Unity's overloaded ==, which is what the two asserts read.
		for (int i = 0; i < 70; i++) Engine.Frame();
		Assert.True(floating == null);
		Assert.False(held == null);
	}
}
