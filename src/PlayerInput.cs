/*
 * Drives one networked player: reads local input to fire weapons and play movement sounds, and
 * keeps health, death, respawn, buffs and the HUD in step across peers through Unity RPCs. Each
 * public Broadcast method sends an RPC, and its matching Remote handler makes the state change on
 * each receiving peer. Update ticks kill confirmations and buffs and counts down the respawn delay
 * that RemoteDie sets. On the local peer it then calls Respawn, which goes through BroadcastAlive
 * and the weapon manager. KillConfirmation entries are timed HUD messages that OnGUI draws.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

/// <summary>
/// Counts down from its starting timeout each frame, while duration keeps the starting value so
/// GetRatio can report the fraction left. For example, a 1.0 s message with 0.25 s left gives 0.25.
/// over turns true once the time drops below zero, and PlayerInput.Update then removes the entry.
/// </summary>
public class KillConfirmation {
	public string text;
	
	private float timeout;
	private float duration;
	
	public bool over;
	
	public KillConfirmation(string _text, float _timeout) {
		text = _text;
		timeout = _timeout;
		duration = _timeout;
	}
	
	public void Update() {
		timeout -= Time.deltaTime;
		over = timeout < 0.0f;
	}
	
	public float GetRatio() {
		return Mathf.Clamp01(timeout / duration);
	}
}

public class PlayerInput : MonoBehaviour {
	
	public GameObject weaponManagerPrefab;
	public WeaponManager weaponManager;
	public WeaponParent weaponParent;
	/// <summary>
	/// Reads through to weaponParent on every access, so it always reflects pickups and removals
	/// made there.
	/// </summary>
	public Weapon weapon {
		get {
			return weaponParent.weapon;
		}
	}
	public Weapon autoPickup;
	public ParticleSystem wobbleParticles;
	
	private Vector3 velocity;
	
	public CharacterController character;
	public CharacterMotor motor;
	
	public MouseLook mouseX;
	public MouseLook mouseY;
	
	public GameObject fpsCamera;
	private AudioListener fpsCameraListener;
	
	public PlayerAnimation playerAnimation;
	
	public NetworkedPlayer remotePlayer;
	
	public SkillBasedMovement skillMovement;
	/// <summary>
	/// Captured once in Start, so SetMovementSpeedMultiplier always scales from the motor's
	/// starting values; applying 0.5 twice still gives half speed, not a quarter.
	/// </summary>
	private float defaultMaxForwardSpeed;
	private float defaultMaxSidewaysSpeed;
	private float defaultMaxBackwardsSpeed;
	private float defaultAirAcceleration;
	
	public bool isLocal;
	
	public Texture2D damageIndicator;
	/// <summary>
	/// RemoteDamage sets this to 1 s and Update counts it down; OnGUI draws the damage indicator
	/// only while it is positive.
	/// </summary>
	private float damageIndicatorTime;
	private float damageIndicatorAngle;
	
	private float respawnTimeout;
	
	public GameObject spectatorCameraPrefab;
	public Camera spectatorCamera;
	
	/// <summary>
	/// Gates Respawn: it is set when the respawn countdown ends (or in Start for a player created
	/// dead) and cleared by SpawnPlayer.
	/// </summary>
	private bool canSpawn = false;
	
	private SpawnPoint[] spawnPoints;
	private Hitbox[] hitboxes;
	
	public NetworkedGame game;
	
	public AudioClip jumpSound;
	public AudioClip landSound;
	public AudioClip hitIndicatorSound;
	
	private bool wasJumping;
	private bool wasFallingFast;
	
	private bool indicateHit;
	private float hitIndicatorTimeout;
	
	private bool temporaryAirControl; // Used for automatically adjusting air control
	
	public Texture2D hitIndicatorTexture;
	public Texture2D whiteTexture;
	
	private WWW statsPost;
	
	public ParticleSystem bloodSquirt;
	
	public AudioClip damageSound;
	public AudioClip deathSound;
	
	public int maxHealth = 100;
	public int health = 100;
	
	public bool disconnected = false;
	
	
	private List<Buff> buffs = new List<Buff>();
	
	/// <summary>
	/// Starts true, so Start sets canSpawn and the local player's first Update spawns it through
	/// Respawn.
	/// </summary>
	public bool dead = true;
	public float respawnDelay = 3.0f;
	
	public string name = string.Empty;
	
	public List<KillConfirmation> killConfirmations = new List<KillConfirmation>();
	
	/// <summary>
	/// -1 matches no index, so the first RandomWeaponPrefab call never rerolls.
	/// </summary>
	private int lastWeaponIndex = -1;
	
	private NetworkedGame network;
	
	/// <summary>
	/// Resolves each type named in serialized buff arguments and admits only primitives, enums,
	/// string, decimal, object, and arrays of these (checked recursively through element types).
	/// Any other type throws SerializationException, which aborts the RemoteAddBuff call.
	/// </summary>
	private class BuffArgsBinder : SerializationBinder {
		public override System.Type BindToType(string assemblyName, string typeName) {
			System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
			if (type != null && IsAllowed(type)) {
				return type;
			}
			throw new SerializationException("Type not allowed in buff arguments: " + typeName);
		}
		
		private static bool IsAllowed(System.Type type) {
			if (type.IsArray) {
				return IsAllowed(type.GetElementType());
			}
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(object);
		}
	}
	
	void Awake() {
		// RemoteAlive can come in with the player's creation, before Start.
		hitboxes = GetComponentsInChildren<Hitbox>();
	}
	
	void Start () {
		network = NetworkedGame.instance;
		// Only the owning peer allocates the view ID. AllBuffered makes peers that join later also
		// create the weapon manager with that same ID.
		if (networkView.isMine) {
			NetworkViewID viewID = Network.AllocateViewID();
			networkView.RPC("SetupWeaponManager", RPCMode.AllBuffered, viewID);
		}
		
		// Copies the sky material from the scene's DefaultCamera so the first-person camera
		// renders the same skybox.
		DefaultCamera skyboxAssigner = (DefaultCamera)GameObject.FindObjectOfType(typeof(DefaultCamera));
		if (skyboxAssigner != null) {
			Skybox skybox = fpsCamera.GetComponent<Skybox>();
			if (skybox != null) {
				skybox.material = skyboxAssigner.GetComponent<Skybox>().material;
			}
		}
		
		if (dead) {
			canSpawn = true;
		}
		
		fpsCameraListener = fpsCamera.GetComponent<AudioListener>();
		
		game = NetworkedGame.instance;
		
		if (autoPickup != null) {
			Pickup(autoPickup);
		}
		
		// Stored before anything can scale them; SetMovementSpeedMultiplier and the air-control
		// reset in Update restore from these values.
		defaultMaxForwardSpeed = motor.movement.maxForwardSpeed;
		defaultMaxSidewaysSpeed = motor.movement.maxSidewaysSpeed;
		defaultMaxBackwardsSpeed = motor.movement.maxBackwardsSpeed;
		defaultAirAcceleration = motor.movement.maxAirAcceleration;
	}
	
	/// <summary>
	/// Runs on every peer, and also for late joiners through the buffer. It creates the weapon
	/// manager, assigns the owner's view ID so the manager's RPCs reach the matching object on all
	/// peers, and parents it at the player's origin.
	/// </summary>
	[RPC]
	private void SetupWeaponManager(NetworkViewID viewID) {
		weaponManager = ((GameObject)GameObject.Instantiate(weaponManagerPrefab)).GetComponent<WeaponManager>();
		weaponManager.networkView.viewID = viewID;
		weaponManager.transform.parent = transform;
		weaponManager.transform.localPosition = Vector3.zero;
		weaponManager.player = this;
	}
	
	void Update() {
		
		foreach(KillConfirmation kc in killConfirmations) {
			kc.Update();
		}
		// Pruned after the loop finishes, because removing items inside the foreach would
		// invalidate the enumerator.
		killConfirmations.RemoveAll(obj => obj.over);
		
		
		// Restores normal air acceleration after TemporaryReduceAirControl once the player lands,
		// or once they fall faster than 30 units/s downward.
		if ((temporaryAirControl && GetVelocity().y < -30.0f) || motor.grounded) {
			temporaryAirControl = false;
			motor.movement.maxAirAcceleration = defaultAirAcceleration;
		}
		
		if (indicateHit) {
			hitIndicatorTimeout -= Time.deltaTime;
			indicateHit = hitIndicatorTimeout > 0.0f;
		}
		
		// respawnTimeout is set to respawnDelay in RemoteDie; with the default 3.0 this frees
		// canSpawn about 3 s of frames after death.
		if (dead && !canSpawn) {
			respawnTimeout -= Time.deltaTime;
			if (respawnTimeout <= 0.0f) {
				canSpawn = true;
			}
		}
		
		// SpawnPlayer clears canSpawn at once, so this does not fire again on the following
		// frames.
		if (isLocal && dead && canSpawn) {
			Respawn();
		}
		
		foreach (Buff buff in buffs) {
			buff.Update();
		}
		
		// Same pattern as the kill confirmations: tick everything, then drop buffs whose over flag
		// is set.
		buffs.RemoveAll(b => b.over);
		
		
		if (isLocal && !game.displayMenu) {
			Screen.lockCursor = true;
		}
		
		if (damageIndicatorTime > 0) {
			damageIndicatorTime -= Time.deltaTime;
		}
		
		// Everything below is for the local, living player only.
		if (!isLocal) {
			return;
		}
		
		if (dead) {
			return;
		}
		
		// The jump sound plays only on the frame jumping turns on, not while it is held.
		bool jumping = motor.IsJumping();
		if (!wasJumping) {
			if (jumping) {
				audio.PlayOneShot(jumpSound);
			}
		}
		
		// The landing sound needs a fast fall on the previous frame, so small drops and walking
		// off steps stay silent.
		if (wasFallingFast && motor.grounded) {
			audio.PlayOneShot(landSound);
		}
		
		wasFallingFast = !motor.grounded && GetVelocity().y <= -28.0f;
		wasJumping = jumping;
		
		
		// Press and release are forwarded separately so a weapon can handle held fire.
		if (Input.GetButtonDown("Fire1")) {
			weapon.FirePrimary(true);
		}
		if (Input.GetButtonUp("Fire1")) {
			weapon.FirePrimary(false);
		}
		if (Input.GetButtonDown("Fire2")) {
			weapon.FireSecondary(true);
		}
		if (Input.GetButtonUp("Fire2")) {
			weapon.FireSecondary(false);
		}
		if (Input.GetButtonDown("Reload")) {
			weapon.Reload();
		}
		
		// Self-kill key: it passes the player's own view ID, so BroadcastDie reports a suicide,
		// with -1 as the weapon index.
		if (isLocal && !dead && Input.GetKeyDown(KeyCode.K)) {
			BroadcastDie(networkView.viewID, -1);
		}
		
		// Drops the stats request once it completes.
		if (statsPost != null && statsPost.isDone) {
			statsPost = null;
		}
		
	}
	
	
	/// <summary>
	/// Copies isLocal onto the weapon before WeaponParent takes it.
	/// </summary>
	public void Pickup(Weapon newWeapon) {
		newWeapon.isLocal = isLocal;
		weaponParent.Pickup(newWeapon);
	}
	 
	 /// <summary>
	 /// Sent by DamagePlayer to the other peers. Every copy loses health and squirts blood, and the
	 /// hurt sound plays only if the player survives and did not damage themselves. Only the
	 /// owner's copy sets the damage indicator and decides death; the !dead check keeps later hits
	 /// on a dying player from broadcasting a second death.
	 /// </summary>
	 [RPC]
	 public void RemoteDamage(NetworkViewID sourcePlayer, int weaponIndex, int damage, float direction, NetworkPlayer source) {
		health -= damage;
		
		bloodSquirt.Emit(10);
		if (health > 0 && sourcePlayer != networkView.viewID) {
			audio.PlayOneShot(damageSound);
		}
		
		if (isLocal) {
			// Turns the world hit bearing into a screen angle relative to facing: yaw 0 and
			// direction 90 give -180.
			damageIndicatorAngle = -transform.rotation.eulerAngles.y - direction - 90;
			damageIndicatorTime = 1.0f;
			
			if (health <= 0 && !dead) {
				BroadcastDie(sourcePlayer, weaponIndex);
				// Self-kills are not recorded. Otherwise a kill record with the weapon name, the
				// escaped killer and victim names and the damage goes out as a GET request, which
				// Update releases when it finishes.
				if (sourcePlayer != networkView.viewID) {
					PlayerInput killer = NetworkView.Find(sourcePlayer).GetComponent<PlayerInput>();
					string url = "http://stats.example/stats/register/kill/" + Weapon.Name(weaponIndex) + "/" + Uri.EscapeDataString(killer.name) + "/" + Uri.EscapeDataString(name) + "/" + damage;
					statsPost = new WWW(url);
				}
			}
		}
	 }
	 
	 
	public Vector3 GetVelocity() {
		// Local players read the CharacterController, and remote copies read NetworkedPlayer's
		// interpolated value.
		return isLocal ? character.velocity : remotePlayer.InterpolatedVelocity();
	}
	
	/*
	 * Buffing
	 */
	public int GetBuffIndex(Buff.Type buffType) {
		// Returns the first matching position, or -1 if none; with stacked duplicates, only the
		// first is found.
		int i = 0;
		foreach (Buff b in buffs) {
			if (b.buffType == buffType) {
				return i;
			}
			i++;
		}
		return -1;
	}
	
	public bool HasBuff(Buff.Type buffType) {
		foreach (Buff buff in buffs) {
			if (buff.buffType == buffType) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The receiver rebuilds the buff from the first constructor that GetConstructors returns,
	/// passing this player, the message age, then the deserialized arguments in order. For example,
	/// args {5} with a 0.12 s delay become (this, 0.12f, 5), so that constructor's parameters must
	/// match that shape.
	/// </summary>
	[RPC]
	public void RemoteAddBuff(int buffIndex, byte[] serializedArgs, NetworkMessageInfo info) {
		float timeOffset = (float)(Network.time - info.timestamp);
		
		System.Type buffType = Buff.GetIndexedType(buffIndex);
		
		BinaryFormatter formatter = new BinaryFormatter();
		formatter.Binder = new BuffArgsBinder();
		MemoryStream stream = new MemoryStream(serializedArgs);
		object[] argObjs = (object[])formatter.Deserialize(stream);
		
		List<object> fullArgs = new List<object>();
		
		fullArgs.Add(this);
		fullArgs.Add(timeOffset);
		
		foreach (object o in argObjs) {
			fullArgs.Add(o);
		}
		
		System.Reflection.ConstructorInfo[] constructors = buffType.GetConstructors();
		
		Buff newBuff = (Buff)constructors[0].Invoke(fullArgs.ToArray());
		
		Debug.Log("Adding buff: " + newBuff.buffType);
		
		AddBuff(newBuff);
	}
	
	/// <summary>
	/// A new type is added and applied. For an existing type: extendable sums the times on both
	/// buffs (2 s plus 3 s gives 5 s), resetable raises the existing time to the new buff's time,
	/// and only stackable adds a second entry and calls OnApply.
	/// </summary>
	public void AddBuff(Buff buff) {
		if (HasBuff(buff.buffType)) {
			int existingBuffIndex = GetBuffIndex(buff.buffType);
			
			if (buff.extendable) {
				float newTimeLeft = buff.timeLeft + buffs[existingBuffIndex].timeLeft;
				buffs[existingBuffIndex].timeLeft = newTimeLeft;
				buff.timeLeft = newTimeLeft;
			}
			
			if (buff.resetable && buffs[existingBuffIndex].timeLeft < buff.timeLeft) {
				buffs[existingBuffIndex].timeLeft = buff.timeLeft;
			}
			
			if (buff.stackable) {
				buffs.Add(buff);
				buff.OnApply();
			}
		} else {
			buffs.Add(buff);
			buff.OnApply();
		}
	}
	
	/// <summary>
	/// Calls OnOver on every buff before clearing, so each buff gets its end callback.
	/// </summary>
	public void RemoveBuffs() {
		foreach (Buff buff in buffs) {
			buff.OnOver();
		}
		buffs.Clear();
	}
	
	[RPC]
	private void RemoteRemoveBuff(int typeIndex) {
		Buff.Type type = Buff.GetIndexedBuffType(typeIndex);
		Debug.Log("Removing buffs of type: " + type);
		
		buffs.RemoveAll(buff => {
			if (buff.buffType == type) {
				buff.OnOver();
				return true;
			}
			return false;
		});
		
	}
	
	public void BroadcastRemoveBuff(Buff.Type type) {
		networkView.RPC("RemoteRemoveBuff", RPCMode.All, Buff.GetBuffIndex(type));
	}
	
	/// <summary>
	/// The arguments travel as one serialized object[] and must pass BuffArgsBinder on receivers.
	/// RPCMode.Others means the sending peer does not add the buff through this path.
	/// </summary>
	public void BroadcastAddBuff(Buff.Type type, params object[] constructorArgs) {
		MemoryStream stream = new MemoryStream();
		BinaryFormatter formatter = new BinaryFormatter();
		formatter.Serialize(stream, constructorArgs);
		byte[] bytes = stream.ToArray();
		networkView.RPC("RemoteAddBuff", RPCMode.Others, Buff.GetBuffIndex(type), bytes);
	}
	
	/*
	 * Life and deaths
	 */
	
	[RPC]
	private void RemoteAlive() {
		// Runs on every peer when the owner spawns. Remote copies show their model and turn back
		// on the hitboxes that RemoteDie disabled, and the owner plays wobble particles.
		dead = false;
		if (!isLocal) {
			playerAnimation.SetVisible(true);
		} else {
			wobbleParticles.Play();
		}
		health = maxHealth;
		motor.canControl = true;
		
		if (!isLocal) {
			SetHitboxEnabled(true);
		}
	}
	
	/// <summary>
	/// Undoes BroadcastDie's camera changes on the owner: it destroys the spectator camera and
	/// turns the first-person audio listener back on.
	/// </summary>
	public void BroadcastAlive() {
		networkView.RPC("RemoteAlive", RPCMode.All);
		if (spectatorCamera != null) {
			Destroy(spectatorCamera.gameObject);
		}
		fpsCameraListener.enabled = true;
	}
	
	/// <summary>
	/// Runs on every peer. Only the killer's own machine shows a kill confirmation, and never for a
	/// suicide. The spectator camera exists only on the owner, because BroadcastDie creates it
	/// before sending this.
	/// </summary>
	[RPC]
	private void RemoteDie(NetworkViewID killerViewID) {
		PlayerInput killer = NetworkView.Find(killerViewID).GetComponent<PlayerInput>();
		if (game.localPlayer == killer && game.localPlayer != this) {
			killer.killConfirmations.Add(new KillConfirmation("Killed " + name, 1.0f));
		}
		
		audio.PlayOneShot(deathSound);
		
		bloodSquirt.Emit(50);
		
		dead = true;
		playerAnimation.SetVisible(false);
		Transform ragdoll = playerAnimation.SpawnRagdoll();
		health = 0;
		
		if (isLocal) {
			SpectatorCamera spectator = spectatorCamera.GetComponent<SpectatorCamera>();
			spectator.target = ragdoll;
			spectator.owner = this;
			motor.SetVelocity(Vector3.zero);
		}
		
		RemoteRemoveWeapon();
		
		// Starts the countdown in Update that leads to canSpawn.
		respawnTimeout = respawnDelay;
		
		SetHitboxEnabled(false);
		
		RemoveBuffs();
		
		network.gameMode.PlayerDies(this, FromViewID(killerViewID));
	}
	
	/// <summary>
	/// Destroys the held weapon and any other weapons under weaponParent. The owner also clears the
	/// manager's buffered weapons. RemoteDie calls it directly, and BroadcastRemoveWeapon sends it
	/// to the other peers.
	/// </summary>
	[RPC]
	private void RemoteRemoveWeapon() {
		Destroy(weapon.gameObject);
		Destroy(weapon);
		
		Weapon[] weapons = weaponParent.GetComponentsInChildren<Weapon>();
		
		foreach(Weapon w in weapons) {
			Destroy(w.gameObject);
			Destroy(w);
		}
		
		if (isLocal) {
			weaponManager.ClearBufferedWeapons();
		}
	}
	
	public void BroadcastRemoveWeapon() {
		networkView.RPC("RemoteRemoveWeapon", RPCMode.Others);
	}
	
	/// <summary>
	/// Only the owner changes weapons: the other peers drop the old weapon, and the manager spawns
	/// and picks up the new one.
	/// </summary>
	public void BroadcastChangeWeaponTo(GameObject weaponPrefab) {
		if (!isLocal) {
			return;
		}
		
		BroadcastRemoveWeapon();
		
		weaponManager.SpawnAndPickup(weaponPrefab);
	}
	
	public void BroadcastDie(NetworkViewID sourcePlayerViewID, int weaponIndex) {
		if (weapon != null) {
			// Removes the weapon's buffered RPCs and destroys it before announcing death.
			Network.RemoveRPCs(weapon.networkView.viewID);
			weaponManager.DestroyWeapon(weapon);
		}
		weaponManager.ClearBufferedWeapons();
		
		fpsCameraListener.enabled = false;
		
		// Must exist before the RemoteDie RPC below, which points this camera at the ragdoll on
		// the local peer.
		spectatorCamera = ((GameObject)Instantiate(spectatorCameraPrefab, Camera.main.transform.position, Camera.main.transform.rotation)).GetComponent<Camera>();
		
		fpsCamera.camera.fov = 80.0f;
		spectatorCamera.fov = 80.0f;
		
		networkView.RPC("RemoteDie", RPCMode.All, sourcePlayerViewID);
		motor.canControl = false;
		
		PlayerInput source = NetworkView.Find(sourcePlayerViewID).GetComponent<PlayerInput>();
		
		if (source != this) {
			BroadcastChatMessage(source.name + " killed " + name + " (" + Weapon.Name(weaponIndex) + ")");
		} else {
			BroadcastChatMessage(name + " suicided (" + Weapon.Name(weaponIndex) + ")");
		}
	}
	
	/// <summary>
	/// Hitboxes come from Awake, so this works even before Start.
	/// </summary>
	public void SetHitboxEnabled(bool enabled) {
		foreach (Hitbox h in hitboxes) {
			h.collider.enabled = enabled;
		}
	}
	
	void OnGUI() {
		if (!isLocal) {
			return;
		}
		
		Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);
		
		if (indicateHit) {
			GUI.DrawTexture(new Rect(center.x - 32, center.y - 32, 64, 64), hitIndicatorTexture);
		}
		
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.skin.label.fontSize = 24;
		Color textColor;
		// ratio runs from 1 to 0. Alpha is clamp01(2*ratio), so the text stays opaque for the
		// first half, then fades. Height is center+100-50*ratio², so ratio 1 sits at +50 and 0.5
		// at +87.5. A half-alpha black copy offset by 2 px forms the shadow.
		foreach (KillConfirmation kc in killConfirmations) {
			float ratio = kc.GetRatio();
			float ratio2 = Mathf.Pow(ratio, 2.0f);
			textColor = new Color(0.0f, 0.0f, 0.0f, 0.5f * Mathf.Clamp01(2.0f * ratio));
			
			GUI.color = textColor;
			GUI.Label(new Rect(2, center.y + 102 - 50 * ratio2, Screen.width, 50), kc.text);
			
			textColor = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(2.0f * ratio));
			
			GUI.color = textColor;
			GUI.Label(new Rect(0, center.y + 100 - 50 * ratio2, Screen.width, 50), kc.text);
		}
		
		GUI.skin.label.alignment = TextAnchor.LowerCenter;
		GUI.skin.label.fontSize = 14;
		textColor = Color.black;
		textColor.a = 0.8f;
		GUI.color = textColor;
		GUI.DrawTexture(new Rect(center.x - 200, Screen.height - 40, 400, 30), whiteTexture);
		textColor = new Color(0.7f, 0.1f, 0.1f, 0.7f);
		GUI.color = textColor;
		// Width scales with remaining health: 50 of 100 gives 195 px.
		GUI.DrawTexture(new Rect(center.x - 195, Screen.height - 35, 390.0f * ((float)health / maxHealth), 20), whiteTexture);
		
		if (damageIndicatorTime > 0) {
			// Rotates and then scales around the screen center, so the 1024x256 texture drawn 840
			// px above center lands at a rotated, height-scaled position.
			float scale = Screen.height / 2500.0f;
			if (damageIndicatorAngle != 0.0f) {
				GUIUtility.RotateAroundPivot(damageIndicatorAngle, center);
				GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), center);
				GUI.DrawTexture(new Rect(center.x - 512, center.y - 840, 1024, 256), damageIndicator);
			}
		}
	}
	
	/// <summary>
	/// Scales the Start defaults: a forward default of 10 with 1.5 gives 15. Air acceleration is
	/// left unchanged.
	/// </summary>
	public void SetMovementSpeedMultiplier(float multiplier) {
		motor.movement.maxForwardSpeed = defaultMaxForwardSpeed * multiplier;
		motor.movement.maxSidewaysSpeed = defaultMaxSidewaysSpeed * multiplier;
		motor.movement.maxBackwardsSpeed = defaultMaxBackwardsSpeed * multiplier;
	}
	
	private void Respawn() {
		SpawnPoint spawn = RandomSpawnPoint();
		
		// With full picking, the player's chosen list entry is used; otherwise the game mode
		// supplies the spawn weapon.
		if (game.gameMode.picking == GameMode.WeaponPicking.full) {
			SpawnPlayer(game.weaponPrefabs[game.weaponListEntry], spawn);
		} else {
			SpawnPlayer(game.gameMode.GetSpawnWeapon(), spawn);
		}
	}
	
	private void SpawnPlayer(GameObject weaponPrefab, SpawnPoint spawn) {
		// Cleared first so Update cannot trigger another Respawn; BroadcastAlive then clears dead.
		canSpawn = false;
		transform.position = spawn.transform.position;
		transform.rotation = spawn.transform.rotation;
		
		motor.SetVelocity(Vector3.zero);
		
		BroadcastAlive();
		
		weaponManager.SpawnAndPickup(weaponPrefab);
	}
	
	
	private GameObject RandomWeaponPrefab() {
	
		int nextIndex = 0;
		int sanityCheck = 0;
		// Rerolls until the pick differs from the last one, up to 100 tries, and never rerolls
		// when only one prefab exists.
		do {
			nextIndex = UnityEngine.Random.Range(0, game.weaponPrefabs.Length);
			sanityCheck++;
		} while (game.weaponPrefabs.Length > 1 && sanityCheck < 100 && lastWeaponIndex == nextIndex);
		
		lastWeaponIndex = nextIndex;
		return game.weaponPrefabs[nextIndex];
	}
	
	private SpawnPoint RandomSpawnPoint() {
		// Integer Random.Range excludes the upper bound, so every index is valid and evenly
		// likely.
		int nextIndex = UnityEngine.Random.Range(0, game.spawnPoints.Length);
		return game.spawnPoints[nextIndex];
	}
	
	public void IndicateHit() {
		audio.PlayOneShot(hitIndicatorSound);
		indicateHit = true;
		// The crosshair hit marker shows for 0.1 s, counted down in Update.
		hitIndicatorTimeout = 0.1f;
	}
	
	[RPC]
	private void RemotePushback(Vector3 vector) {
		motor.SetVelocity(GetVelocity() + vector);
	}
	
	/// <summary>
	/// A remote copy cannot move its player, so the push goes only to the owner, whose motor
	/// applies it.
	/// </summary>
	public void Pushback(Vector3 vector) {
		if (isLocal) {
			motor.SetVelocity(GetVelocity() + vector);
		} else {
			Debug.Log("Remote pushback >:D");
			
			networkView.RPC("RemotePushback", networkView.owner, vector);
		}
	}
	
	public void TemporaryReduceAirControl(bool bunnyJump) {
		// Stays at 1 until Update sees landing or a fast fall.
		motor.movement.maxAirAcceleration = 1.0f;
		temporaryAirControl = true;
	}
	
	/*
	 * Identity
	 */
	 
	 [RPC]
	 void RemoteNewName(string newName, NetworkMessageInfo info) {
	 	// game is set in Start, and this RPC can arrive before Start.
	 	if (game == null) {
	 		game = NetworkedGame.instance;
	 	}
	 	// Messages older than 10 s, such as buffered replays for a late joiner, update the name
	 	// without chat text. An empty name means a first join.
	 	if (Network.time - info.timestamp < 10.0) {
		 	if (name == string.Empty) {
		 		game.PushLocalChatMessage(newName + " joined the game.");
		 	} else {
			 	game.PushLocalChatMessage(name + " changed name to " + newName);
			 }
		} // else ignore due to timeout
	 	name = newName;
	 }
	 
	 public void BroadcastNewName(string newName) {
	 	// Buffered for all, so later joiners learn the current name.
	 	networkView.RPC("RemoteNewName", RPCMode.AllBuffered, newName);
	 }
	 
	 /*
	  * Misc
	  */
	 public void DamagePlayer(PlayerInput source, Weapon.WeaponType weaponType, Vector3 position, int baseDamage) {
	 	// Called on the attacker's peer. The bearing from the hit position to the victim is
	 	// atan2(dz, dx) in degrees. An attacker directly on the victim's -x side gives 0, which is
	 	// replaced by 0.001. A zero position leaves direction at 0.
	 	if (dead) {
	 		return;
	 	}
	 	
	 	int weaponIndex = (int)weaponType;
	 	
	 	if (source.isLocal) {
	 		if (this != game.localPlayer) {
	 			source.IndicateHit();
	 		}
	 	} else {
	 		Debug.LogWarning("DamagePlayer() from a remote source.");
	 	}
	 	
	 	float direction = 0;
	 	
	 	if (position != Vector3.zero) {
		 	Vector3 selfPosition = transform.position;
		 	
		 	Vector2 relativePosition = new Vector2(selfPosition.x - position.x, selfPosition.z - position.z);
		 	direction = Mathf.Atan2(relativePosition.y, relativePosition.x) * Mathf.Rad2Deg;
		 	
		 	if (direction == 0) {
		 		direction = 0.001f;
		 	}
	 	}
	 	
	 	networkView.RPC("RemoteDamage", RPCMode.Others, source.networkView.viewID, weaponIndex, baseDamage, direction, networkView.owner);
	 }
	 
	 [RPC]
	 private void RemoteChatMessage(string message) {
	 	game.PushLocalChatMessage(message);
	 }
	 
	 public void BroadcastChatMessage(string message) {
	 	// Sent to the other peers only, so the sender's own chat does not receive it here.
	 	networkView.RPC("RemoteChatMessage", RPCMode.Others, message);
	 }
	 
	 public static PlayerInput FromViewID(NetworkViewID viewID) {
	 	return NetworkView.Find(viewID).GetComponent<PlayerInput>();
	 }
	 
	 public bool IsGrounded() {
	 	// Casts a 0.3-radius sphere up to 1 unit straight down from the player's position.
	 	return Physics.SphereCast(new Ray(transform.position, Vector3.down), 0.3f, 1.0f, 61695); // Excludes layers 8-11
	 }
	 
	 public bool HasFullHealth() {
	 	return health >= maxHealth;
	 }
	 
	 public void Heal(int ammount) {
	 	wobbleParticles.Play();
	 	// Clamped to 0..maxHealth: 90 plus 25 with max 100 gives 100.
	 	health = Mathf.Clamp(health + ammount, 0, maxHealth);
	 }
}
