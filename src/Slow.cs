/*
 * A resettable buff that scales the player's movement speed by multiplier while it lasts and sets
 * it back to 1 when over. timeOffset is taken off the duration, so 3 s with an offset of 0.5 lasts
 * 2.5 s.
 */
using UnityEngine;

public class Slow : Buff {

	private float multiplier;

	public Slow(PlayerInput player, float timeOffset, float multiplier, float duration) : base(player, Type.Slow, duration - timeOffset) {
		this.multiplier = multiplier;
		resetable = true;
	}

	public override void OnApply() {
		player.SetMovementSpeedMultiplier(multiplier);
	}

	public override void OnOver() {
		player.SetMovementSpeedMultiplier(1f);
	}

	// Applies it here and sends the constructor's arguments to the others.
	public static void BroadcastInstansiate(PlayerInput player, float multiplier, float duration) {
		player.AddBuff(new Slow(player, 0f, multiplier, duration));
		player.BroadcastAddBuff(Type.Slow, multiplier, duration);
	}
}
