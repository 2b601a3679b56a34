using UnityEngine;

/// <summary>
/// Hides the player's body and the weapon in hand from the other players while it lasts.
/// </summary>
public class Invisibility : Buff {

	public Invisibility(PlayerInput player, float timeOffset, float duration) : base(player, Type.Invisibility, duration - timeOffset) {
		resetable = true;
	}

	public override void OnApply() {
		if (!player.isLocal) {
			SetVisible(false);
		}
	}

	public override void OnOver() {
		if (!player.isLocal && !player.dead) {
			SetVisible(true);
		}
	}

	void SetVisible(bool visible) {
		player.playerAnimation.SetVisible(visible);
		foreach (Renderer r in player.weaponParent.GetComponentsInChildren<Renderer>()) {
			r.enabled = visible;
		}
	}

	public static void BroadcastInstansiate(PlayerInput player, float duration) {
		player.AddBuff(new Invisibility(player, 0f, duration));
		player.BroadcastAddBuff(Type.Invisibility, duration);
	}
}
