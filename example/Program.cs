// The start: does the Unity editor's and engine's part for the game's scripts. It builds the scenes and prefabs the
// editor would hold, in their plainest form and with no art (blank placeholder textures and clips), then runs the
// frame loop on commands read from standard input, one a line (README.md lists them). The optional argument is
// the scene to start with (default 0, the boot scene).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

static class Program {
	/// <summary>
	/// Bits 0 and 9, so 1 + 512 = 513, since shifts bind tighter than the OR. Layer 9 holds the
	/// hitboxes, while the player body's layer 8 is left out of the mask.
	/// </summary>
	const int HitLayers = 1 << 0 | 1 << 9;

	static int Main(string[] args) {
		// Every prefab is built once here, before any scene; the scene closures below only store
		// references to them.
		GameObject[] weapons = Weapons();
		GameObject deathmatch = GameModePrefab<GameMode>("Deathmatch", "Arena", "Courtyard", "Hangar");
		GameObject gentlemen = GameModePrefab<HonourableGentlemen>("HonourableGentlemen", "Landing Zone");
		GameObject vtol = Engine.Prefab("VTOL");
		vtol.AddComponent<Renderer>();
		vtol.AddComponent<VTOL>();
		// Only the HonourableGentlemen mode gets the VTOL prefab.
		gentlemen.GetComponent<HonourableGentlemen>().vtolPrefab = vtol;
		GameObject player = PlayerPrefab();

		// Registered first, so boot is index 0. Menu follows as 1, then each map in mode order:
		// arena 2, courtyard 3, hangar 4, landingzone 5.
		Engine.RegisterScene("boot", () => {
			GameObject g = new GameObject("NetworkedGame");
			g.AddComponent<NetworkView>();
			NetworkedGame game = g.AddComponent<NetworkedGame>();
			game.playerPrefab = player;
			game.weaponPrefabs = weapons;
			// The cast gives 7, which is the Railgun prefab because Weapons() returns its prefabs
			// in WeaponType order.
			game.debugWeaponPrefab = weapons[(int)Weapon.WeaponType.Railgun];
			game.gameModes = new List<GameObject> { deathmatch, gentlemen };
			game.crosshairTexture = Texture("crosshair");
			game.logo = Texture("logo");
			game.whiteTexture = Texture("white");
			game.maleSounds = Clips("male");
			game.femaleSounds = Clips("female");
			game.male2Sounds = Clips("male2");
			game.debugJoinAddress = "127.0.0.1";
			new GameObject("WeaponCleanupHack").AddComponent<WeaponCleanupHack>();
			new GameObject("GotoMenu").AddComponent<GotoMenu>();
		});
		Engine.RegisterScene("menu", () => {
			new GameObject("RestartGame").AddComponent<RestartGame>();
			DefaultCamera();
		});
		foreach (GameObject mode in new GameObject[] { deathmatch, gentlemen }) {
			foreach (Level level in mode.GetComponent<GameMode>().levels) {
				// Declared inside the loop, so each closure keeps its own value. Only the Landing
				// Zone scene is built with the VTOL path and the pickup.
				bool vtolMap = mode == gentlemen;
				Engine.RegisterScene(level.internalName, () => Map(vtolMap));
			}
		}

		// A non-numeric argument makes int.Parse throw before the first frame. An argument of 2,
		// for example, starts in the arena.
		Engine.LoadScene(args.Length > 0 ? int.Parse(args[0]) : 0);
		string line;
		while ((line = Console.ReadLine()) != null) Command(line.Trim());
		Network.Disconnect();
		return 0;
	}

	static void Command(string line) {
		// Splits at the first space only, so "axis Mouse X 0.5" gives the command "axis" and the
		// rest "Mouse X 0.5".
		string[] words = line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0]) {
		case "wait":
			// Runs that many frames. Each one adds timeScale/60 to Time.time, so at timeScale 1
			// "wait 60" is one second of game time.
			for (int i = int.Parse(rest); i > 0; i--) Engine.Frame();
			break;
		case "key": Engine.Press(rest); break;
		case "hold": Engine.Hold(rest); break;
		case "release": Engine.Release(rest); break;
		case "click": Engine.Click(rest); break;
		case "axis":
			// The value follows the last space, so axis names may contain spaces: "Mouse X 0.5"
			// sets "Mouse X" to 0.5.
			int space = rest.LastIndexOf(' ');
			// The invariant culture makes the decimal separator a dot whatever the machine's
			// locale.
			Engine.Axis(rest.Substring(0, space), float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture));
			break;
		case "set":
			string[] control = rest.Split(' ', 2);
			// "set 3 on" gives control 3 the value "on"; with no value, the control gets an empty
			// string.
			Engine.Set(int.Parse(control[0]), control.Length > 1 ? control[1] : "");
			break;
		// Write rather than WriteLine, because both texts already end in a newline.
		case "screen": Console.Write(Engine.ScreenText()); break;
		case "scene": Console.Write(Engine.SceneText()); break;
		// A line that is blank after trimming does nothing.
		case "": break;
		default: Console.Error.WriteLine("unknown command: " + line); break;
		}
	}

	/// <summary>
	/// Blank 64x64 textures; only their names tell them apart.
	/// </summary>
	static Texture2D Texture(string name) { return new Texture2D(64, 64) { name = name }; }
	static AudioClip Clip(string name) { return new AudioClip { name = name }; }
	/// <summary>
	/// Three clips per voice, always in the order jump, damage, death.
	/// </summary>
	static List<AudioClip> Clips(string voice) { return new List<AudioClip> { Clip(voice + " jump"), Clip(voice + " damage"), Clip(voice + " death") }; }

	static GameObject Child(GameObject parent, string name) { return Child(parent, name, Vector3.zero); }
	/// <summary>
	/// The parent is set first, so the position is local to it; Vector3.zero puts the child exactly
	/// on its parent.
	/// </summary>
	static GameObject Child(GameObject parent, string name, Vector3 position) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent.transform;
		g.transform.localPosition = position;
		return g;
	}

	// Gives every unset asset or engine component field a placeholder, or a child holding that component.
	static void Fill(Component c, params string[] skip) {
		// Only public instance fields are examined.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type t = f.FieldType;
			// Value-type fields box to a non-null object and so are always skipped. Fields already
			// set, names in skip, and fields declared on Weapon itself are skipped too, so for a
			// weapon only its subclass's own fields get filled.
			if (f.GetValue(c) != null || Array.IndexOf(skip, f.Name) >= 0 || f.DeclaringType == typeof(Weapon)) continue;
			if (t == typeof(Texture2D)) f.SetValue(c, Texture(f.Name));
			else if (t == typeof(AudioClip)) f.SetValue(c, Clip(f.Name));
			else if (t == typeof(GameObject)) f.SetValue(c, Child(c.gameObject, f.Name));
			else if (t.IsArray && typeof(Component).IsAssignableFrom(t.GetElementType())) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
			else if (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Component).Assembly) {
				GameObject child = Child(c.gameObject, f.Name);
				// Every GameObject already has a Transform, so the child's own one is used rather
				// than adding another.
				f.SetValue(c, t == typeof(Transform) ? child.transform : child.AddComponent(t));
			}
		}
	}

	/// <summary>
	/// Registers a named asset prefab carrying a Renderer and one T component.
	/// </summary>
	static GameObject Prefab<T>(string name) where T : Component {
		GameObject g = Engine.Prefab(name);
		g.AddComponent<Renderer>();
		g.AddComponent<T>();
		return g;
	}

	static GameObject WeaponPrefab<T>(string name, Action<T> setup) where T : Weapon {
		GameObject g = Prefab<T>(name);
		T weapon = g.GetComponent<T>();
		// The view observes the weapon, so the weapon's OnSerializeNetworkView decides what is
		// sent for it.
		g.AddComponent<NetworkView>().observed = weapon;
		g.AddComponent<AudioSource>();
		// Set before setup, so a setup could still change it.
		weapon.hitLayers = HitLayers;
		if (setup != null) setup(weapon);
		// Runs last, so fields the setup assigned are kept and only the remaining ones get
		// placeholders.
		Fill(weapon);
		return g;
	}

	// In the order of Weapon.WeaponType.
	static GameObject[] Weapons() {
		// One impact prefab is shared by Railgun, Revolver and Sten.
		GameObject impact = Engine.Prefab("BulletImpact");
		impact.AddComponent<ParticleSystem>();
		GameObject ray = Prefab<RayBeam>("RayBeam");
		ray.AddComponent<LineRenderer>();
		GameObject disc = Prefab<DiscProjectile>("DiscProjectile");
		disc.AddComponent<NetworkView>();
		// Entry i of this array is WeaponType i, from Dagger at 0 to Sten at 10. WeaponManager
		// sends these indexes between peers.
		return new GameObject[] {
			WeaponPrefab<Dagger>("Dagger", w => {
				w.model = Child(w.gameObject, "model");
				w.model.AddComponent<Animation>();
				// Two attack animation names, played on the model child's Animation component.
				w.attackAnimations = new string[] { "swipeLeft", "swipeRight" };
			}),
			WeaponPrefab<DiscGun>("DiscGun", w => w.discProjectilePrefab = disc),
			WeaponPrefab<Disintegrator>("Disintegrator", w => w.projectilePrefab = Prefab<DisintegratorProjectile>("DisintegratorProjectile")),
			WeaponPrefab<HammerHead>("HammerHead", w => {
				w.leftLaser = Laser(w.gameObject, "leftLaser");
				w.rightLaser = Laser(w.gameObject, "rightLaser");
				w.centerLaser = Laser(w.gameObject, "centerLaser");
				w.centerLaser.end.gameObject.AddComponent<ParticleSystem>();
				// Heat that outruns the cooling, so that three bursts in a row overheat it.
				w.overheatRate = 2f;
			}),
			WeaponPrefab<ImpactRammer>("ImpactRammer", null),
			WeaponPrefab<Javelin>("Javelin", null),
			WeaponPrefab<NadeLauncher>("NadeLauncher", w => w.nadePrefab = Prefab<NadeProjectile>("NadeProjectile")),
			WeaponPrefab<Railgun>("Railgun", w => {
				w.bulletImpactPrefab = impact;
				w.rayPrefab = ray;
			}),
			WeaponPrefab<Revolver>("Revolver", w => w.bulletImpactPrefab = impact),
			WeaponPrefab<Shuriken>("Shuriken", w => w.projectilePrefab = Prefab<ShurikenProjectile>("ShurikenProjectile")),
			WeaponPrefab<Sten>("Sten", w => w.bulletImpactPrefab = impact)
		};
	}

	/// <summary>
	/// The end child starts at the laser's own position, so the line has zero length until end
	/// moves.
	/// </summary>
	static LaserBeam Laser(GameObject weapon, string name) {
		GameObject g = Child(weapon, name);
		LaserBeam laser = g.AddComponent<LaserBeam>();
		laser.lineRenderer = g.AddComponent<LineRenderer>();
		laser.end = Child(g, "end").transform;
		return laser;
	}

	/// <summary>
	/// The mode gets its own NetworkView, and its levels are children of the prefab, one per map
	/// name.
	/// </summary>
	static GameObject GameModePrefab<T>(string name, params string[] maps) where T : GameMode {
		GameObject g = Engine.Prefab(name);
		g.AddComponent<NetworkView>();
		T mode = g.AddComponent<T>();
		mode.levels = new List<Level>();
		foreach (string map in maps) {
			Level level = Child(g, map).AddComponent<Level>();
			level.name = map;
			// Spaces are removed and letters lower-cased, so "Landing Zone" becomes "landingzone",
			// which is also that map's scene name in Main.
			level.internalName = map.Replace(" ", "").ToLowerInvariant();
			level.thumbnail = Texture(level.internalName);
			mode.levels.Add(level);
		}
		return g;
	}

	// Layer 8 the body, 9 the hitboxes, whose colliders are off until the player is alive in another program.
	static GameObject PlayerPrefab() {
		GameObject player = Engine.Prefab("Player");
		player.layer = 8;
		player.AddComponent<CharacterController>();
		PlayerInput input = player.AddComponent<PlayerInput>();
		input.character = player.GetComponent<CharacterController>();
		input.motor = player.AddComponent<CharacterMotor>();
		// Horizontal look turns the whole player, while the vertical look added to the camera
		// below pitches only the camera.
		input.mouseX = player.AddComponent<MouseLook>();
		input.mouseX.axes = MouseLook.RotationAxes.MouseX;
		player.AddComponent<AudioSource>();
		input.remotePlayer = player.AddComponent<NetworkedPlayer>();
		// The view observes NetworkedPlayer, whose OnSerializeNetworkView carries the movement
		// state.
		player.AddComponent<NetworkView>().observed = input.remotePlayer;
		PlayerPrediction prediction = player.AddComponent<PlayerPrediction>();

		GameObject body = Child(player, "Body");
		body.AddComponent<Renderer>();
		input.playerAnimation = body.AddComponent<PlayerAnimation>();
		input.playerAnimation.ragdollPrefab = Engine.Prefab("Ragdoll");
		input.playerAnimation.ragdollPrefab.AddComponent<Renderer>();

		// The camera sits 0.7 above the player's origin.
		input.fpsCamera = Child(player, "Camera", new Vector3(0, 0.7f, 0));
		input.fpsCamera.tag = "MainCamera";
		input.fpsCamera.AddComponent<Camera>().fov = 80f;
		input.fpsCamera.AddComponent<AudioListener>();
		input.fpsCamera.AddComponent<Skybox>();
		input.mouseY = input.fpsCamera.AddComponent<MouseLook>();
		input.mouseY.axes = MouseLook.RotationAxes.MouseY;
		// PlayerPrediction needs the camera transform to apply the received pitch.
		prediction.fpsCamera = input.fpsCamera.transform;
		input.weaponParent = Child(input.fpsCamera, "WeaponParent").AddComponent<WeaponParent>();
		input.weaponParent.player = input;

		// A 1x2x1 body box with multiplier 1, and a 0.6 cube head 0.8 higher with multiplier 2.
		Hitbox(input, "Hitbox Body", Vector3.zero, new Vector3(1f, 2f, 1f), 1f);
		Hitbox(input, "Hitbox Head", new Vector3(0, 0.8f, 0), new Vector3(0.6f, 0.6f, 0.6f), 2f);

		input.weaponManagerPrefab = Engine.Prefab("WeaponManager");
		input.weaponManagerPrefab.AddComponent<NetworkView>();
		input.weaponManagerPrefab.AddComponent<WeaponManager>();
		input.spectatorCameraPrefab = Engine.Prefab("SpectatorCamera");
		input.spectatorCameraPrefab.AddComponent<Camera>();
		input.spectatorCameraPrefab.AddComponent<AudioListener>();
		input.spectatorCameraPrefab.AddComponent<SpectatorCamera>();
		// Runs last, so the components wired above are kept; the field named spectatorCamera is
		// left as it is.
		Fill(input, "spectatorCamera");
		return player;
	}

	static void Hitbox(PlayerInput input, string name, Vector3 position, Vector3 size, float multiplier) {
		GameObject g = Child(input.gameObject, name, position);
		g.layer = 9;
		BoxCollider box = g.AddComponent<BoxCollider>();
		box.size = size;
		box.enabled = false;
		Hitbox hitbox = g.AddComponent<Hitbox>();
		hitbox.player = input;
		hitbox.damageMultiplier = multiplier;
	}

	static void DefaultCamera() {
		GameObject g = new GameObject("DefaultCamera");
		g.AddComponent<Camera>();
		g.AddComponent<Skybox>().material = new Material { name = "sky" };
		g.AddComponent<DefaultCamera>();
	}

	static GameObject Place(string name, Vector3 position, float bearing) {
		GameObject g = new GameObject(name);
		g.transform.position = position;
		// The bearing is a yaw in degrees about the vertical axis; 180 turns the object to face
		// -z.
		g.transform.rotation = Quaternion.Euler(0, bearing, 0);
		return g;
	}

	// A floor whose top is at height 0 and two spawn points ten units apart, facing each other.
	static void Map(bool vtolMap) {
		GameObject floor = Place("Floor", new Vector3(0, -0.5f, 0), 0);
		// A box 1 unit thick centred at -0.5, so its top lies at height 0, and it spans 100 by
		// 100.
		floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
		floor.AddComponent<Renderer>();
		Place("SpawnPoint A", new Vector3(0, 1, -5), 0).AddComponent<SpawnPoint>();
		Place("SpawnPoint B", new Vector3(0, 1, 5), 180).AddComponent<SpawnPoint>();
		DefaultCamera();
		// Only the VTOL maps get the waypoints and the alloy pickup below.
		if (!vtolMap) return;
		// Empty markers holding only a position and a bearing.
		Place("_VTOL Start", new Vector3(-60, 40, -60), 45);
		Place("_VTOL Inbound", new Vector3(-30, 30, 0), 90);
		Place("_VTOL Approach", new Vector3(-10, 10, 20), 90);
		Place("_VTOL LZ", new Vector3(0, 0, 20), 90);
		Place("_VTOL Leave", new Vector3(30, 20, 20), 90);
		Place("_VTOL End", new Vector3(60, 40, 20), 90);
		// Placed 3 units to the side of spawn point A, half a unit above the floor.
		GameObject alloy = Place("Alloy", new Vector3(3, 0.5f, -5), 0);
		// A trigger collider, so players pass through it rather than being stopped.
		alloy.AddComponent<BoxCollider>().isTrigger = true;
		alloy.AddComponent<NetworkView>();
		alloy.AddComponent<Light>();
		AlloyPickup pickup = alloy.AddComponent<AlloyPickup>();
		pickup.glowLight = alloy.GetComponent<Light>();
		pickup.model = Child(alloy, "Model").transform;
		pickup.model.gameObject.AddComponent<Renderer>();
	}
}
