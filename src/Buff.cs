using UnityEngine;

/// <summary>
/// A timed effect on a player. PlayerInput.RemoteAddBuff builds a subclass through its only
/// public constructor, with (player, time offset, the broadcast arguments...).
/// </summary>
public class Buff {

	public enum Type { Invisibility, Slow }

	// In the order of Type.
	private static readonly System.Type[] types = { typeof(Invisibility), typeof(Slow) };

	public Type buffType;
	public float timeLeft;
	public bool over, extendable, resetable, stackable;

	protected PlayerInput player;

	protected Buff(PlayerInput player, Type buffType, float timeLeft) {
		this.player = player;
		this.buffType = buffType;
		this.timeLeft = timeLeft;
	}

	public void Update() {
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0f && !over) {
			over = true;
			OnOver();
		}
	}

	public virtual void OnApply() {
	}

	public virtual void OnOver() {
	}

	public static System.Type GetIndexedType(int index) {
		return types[index];
	}

	public static Type GetIndexedBuffType(int index) {
		return (Type)index;
	}

	public static int GetBuffIndex(Type type) {
		return (int)type;
	}
}
