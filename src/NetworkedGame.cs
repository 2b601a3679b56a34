/*
 * Persistent singleton that draws the menu, settings and chat GUI, stores settings in PlayerPrefs,
 * and hosts or joins games through Unity's legacy Network and MasterServer. Hosting runs
 * StartServer, then OnServerInitialized, then BroadcastLoadLevel, whose buffered RemoteLoadLevel
 * makes every peer load the map with networking paused. OnLevelWasLoaded resumes networking, lets
 * the server network-instantiate the game mode and spawns the local player. CreatePlayer's
 * buffered RemotePlayerCreated queues each player, and Update hands them to gameMode.PlayerJoined
 * one per frame. Disconnects travel back the same way through RemotePlayerDisconnected.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NetworkedGame : MonoBehaviour
{
	/// <summary>
	/// Game type key for both RegisterHost and RequestHostList, so hosts and browsers find each
	/// other only while they share it.
	/// </summary>
	const string GAME_NAME = "Steel7DFPS2013_PUBLIC_2";
	
    public static NetworkedGame instance;

    const string credits = "--- ROOT ARENA ---\n\n" +
        "Credits:\n\n\n" +
        "- Main contributors -\n\n" +
        "Game design and development by Alex Doe\n" +
        "Concept art and design input - Sam Roe\n" +
        "Menu theme by Kim Poe\n\n\n" +
        "- Voice Talent -\n\n" +
        "Voice One\n" +
        "Voice Two\n" +
        "Voice Three\n\n\n" +
        "- Additional music -\n\n" +
        "Artist One - Devoid of Gravity\n" +
        "Artist Two - Smudj\n\n\n" +
        "- Special Thanks -\n\n" +
        " Pat, Lee and Max for organizing 7DFPS!\n" +
        "Everyone who wanted to model stuff that I turned down.\n" +
        "All testers!\n\n\n" +
        "Thank you for playing!";

    /// <summary>
    /// currentMenu chooses the host or credits panel; the two flags open the server list and the
    /// direct-connect box, which draw over that area.
    /// </summary>
    SubMenu currentMenu;
    bool displayGameList;
    bool displayConnectIP;

    enum SubMenu
    {
        none,
        host,
        join,
        options,
        credits
    }

    public string playerName = "UnnamedPlayer";
    public string debugJoinAddress = "192.168.1.109";
	/// <summary>
	/// Text from the Connect to IP box, read either as a bare host or as host:port.
	/// </summary>
	string ipString = string.Empty;
    public GameObject playerPrefab;
    public GameObject debugSpawnWeaponPrefab;

    bool hasSpawnedServerCharacter;

    public SpawnPoint[] spawnPoints;
    public GameObject[] weaponPrefabs;
    public GameObject debugWeaponPrefab;
    /// <summary>
    /// Assigned in CreatePlayer and cleared on Disconnect; SaveSettings and chat both check it for
    /// null before use.
    /// </summary>
    public PlayerInput localPlayer;
    /// <summary>
    /// True from CreatePlayer until Disconnect; it switches the menu between lobby buttons and
    /// in-game buttons and enables the chat box.
    /// </summary>
    bool ingame;
    public bool isServer;
    public bool displayMenu = true;
    private bool writeChatMessage;

    List<string> chatMessages = new List<string>();
    private string chatMessage = string.Empty;

    public Texture2D crosshairTexture;
    public Color crosshairColor = Color.white;

    public float mouseSensitivity = 7f;
    public bool invertMouse;

    public Texture2D logo;

    public List<AudioClip> maleSounds = new List<AudioClip>();
    public List<AudioClip> femaleSounds = new List<AudioClip>();
    public List<AudioClip> male2Sounds = new List<AudioClip>();
    /// <summary>
    /// Each string array feeds a Popup.List, with the matching int holding the selected index and
    /// the bool holding whether the dropdown is open.
    /// </summary>
    string[] voiceList;
    int voiceListEntry;
    bool showVoiceList;

    string[] weaponList;
    public int weaponListEntry;
    bool showWeaponList;

    string[] gameModeList;
    public int gameModeListEntry;
    bool showGameModeList;

    string[] levelList;
    public int levelListEntry;
    bool showLevelList;

    GUIStyle listStyle;
    public Texture2D whiteTexture;

    float globalVolume = 1f;

    /// <summary>
    /// gameModes are prefabs carrying a GameMode component. gameMode starts as the selected
    /// prefab's component and, on the server, becomes the network-instantiated copy once a level
    /// loads.
    /// </summary>
    public List<GameObject> gameModes = new List<GameObject>();
    public GameMode gameMode;
    public int gameModeIndex;

    string gameName;
    /// <summary>
    /// Set to 1 in OnServerInitialized and incremented on every level broadcast, so each loaded
    /// level gets a fresh network prefix.
    /// </summary>
    int nextLevelPrefix;

    void Awake()
    {
        // Keeps this object alive across level loads, so its RPCs and OnLevelWasLoaded still run
        // after a map change.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        instance = this;

        gameModeList = new string[gameModes.Count];
        for (int i = 0; i < gameModeList.Length; i++)
        {
            gameModeList[i] = gameModes[i].name;
        }

        // Fills levelList before OnGUI first indexes levelList[levelListEntry].
        UpdateMapList(0);

        playerName = PlayerPrefs.GetString("PlayerName", "UnnamedPlayer");

        gameName = playerName + "'s game";

        crosshairColor.r = PlayerPrefs.GetFloat("CrosshairR", 1);
        crosshairColor.g = PlayerPrefs.GetFloat("CrosshairG", 1);
        crosshairColor.b = PlayerPrefs.GetFloat("CrosshairB", 1);
        crosshairColor.a = PlayerPrefs.GetFloat("CrosshairA", 0.7f);
        mouseSensitivity = PlayerPrefs.GetFloat("MouseSensitivity", 7);
        invertMouse = PlayerPrefs.GetInt("InvertMouse", 0) == 1;

        globalVolume = PlayerPrefs.GetFloat("GlobalVolume", 1f);
        AudioListener.volume = globalVolume;

        voiceList = new string[3];
        voiceList[0] = "Male";
        voiceList[1] = "Female";
        voiceList[2] = "Male2";

        // With no saved value this reads 0, which SetupVoice treats as the male set.
        voiceListEntry = PlayerPrefs.GetInt("VoiceIndex");

        // Weapon names come from the prefab names; the selection is not saved and restarts at 0.
        weaponList = new string[weaponPrefabs.Length];
        weaponListEntry = 0;
        for (int i = 0; i < weaponPrefabs.Length; i++)
        {
            weaponList[i] = weaponPrefabs[i].name;
        }

        // White text with whiteTexture as the hover background, shared by every Popup list.
        listStyle = new GUIStyle();
        listStyle.normal.textColor = Color.white;
        listStyle.hover.background = whiteTexture;
        listStyle.onHover.background = whiteTexture;
        listStyle.padding.left = 4;
        listStyle.padding.right = 4;
        listStyle.padding.top = 4;
        listStyle.padding.bottom = 4;
    }

    /// <summary>
    /// RemotePlayerCreated can run before gameMode exists, so players wait here. Update passes at
    /// most one per frame once gameMode is set.
    /// </summary>
    Queue<PlayerInput> bufferedJoiningPlayers = new Queue<PlayerInput>();

    void Update()
    {
        if (gameMode != null && bufferedJoiningPlayers.Count > 0)
        {
            gameMode.PlayerJoined(bufferedJoiningPlayers.Dequeue());
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            Debug.Log("Enter pressed!");
        }

        // Showing the menu frees the cursor. Hiding it in game saves settings, which also pushes
        // sensitivity and voice to the local player.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.F1))
        {
            displayMenu = !displayMenu;

            if (displayMenu)
            {
                Screen.lockCursor = false;
            }
            else if(ingame)
            {
                SaveSettings();
            }
        }

        // Holding H and D outside a game hosts an unlisted game on mode 0, level 2, and selects
        // debugWeaponPrefab if weaponPrefabs contains it.
        if (!ingame && Input.GetKey(KeyCode.H) && Input.GetKey(KeyCode.D))
        {
            StartServer("Hidden game", 0, 2, false);

            for (int i = 0; i < weaponPrefabs.Length; i++)
            {
                if (weaponPrefabs[i] == debugWeaponPrefab)
                {
                    weaponListEntry = i;
                    break;
                }
            }

            SaveSettings();
        }

		// Holding J and D connects to debugJoinAddress on port 25002.
		if (!ingame && Input.GetKey(KeyCode.J) && Input.GetKey(KeyCode.D))
        {
            Network.Connect(debugJoinAddress, 25002);
            SaveSettings();
        }
    }

	void OnGUI() {
		Event e = Event.current;
		// Return is read from the GUI event: the first press opens the chat box, and the second
		// sends any non-empty text prefixed with the local player's name, then closes it.
		if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Return) {
			if (writeChatMessage) {
				if (chatMessage != string.Empty) {
					if (localPlayer != null) {
						localPlayer.BroadcastChatMessage (localPlayer.name + ": " + chatMessage);
					}
				}
				chatMessage = string.Empty;
				writeChatMessage = false;
			} else {
				writeChatMessage = true;
			}
		}
		
		if (displayMenu) {
			GUI.Box (new Rect (5, 5, 115, 250), string.Empty);
			
			if (!ingame) {
				if (GUI.Button (new Rect (10, 10, 100, 45), "Host")) {
					currentMenu = SubMenu.host;
				}
				if (GUI.Button (new Rect (10, 60, 100, 45), "Join")) {
					// The host list arrives asynchronously; the list panel polls whatever has
					// arrived on every GUI pass.
					MasterServer.RequestHostList (GAME_NAME);
					displayGameList = true;
					SaveSettings ();
				}
				if (GUI.Button (new Rect (10, 110, 100, 45), "Connect to IP")) {
					displayConnectIP = true;
					SaveSettings ();
				}
				if (GUI.Button (new Rect (10, 160, 100, 45), "Credits")) {
					currentMenu = SubMenu.credits;
				}
				if (currentMenu == SubMenu.host) {
					GUI.Box (new Rect (125, 5, 450, 350), "Host Game");
					
					GUI.Label (new Rect (140, 10, 150, 20), "Game Mode:");
					// Picking a mode calls UpdateMapList, which rebuilds the map names and resets
					// the map choice to 0.
					Popup.List (new Rect (140, 30, 150, 20), ref showGameModeList, ref gameModeListEntry, new GUIContent (gameModeList [gameModeListEntry]), gameModeList, listStyle, UpdateMapList);
					
					GUI.Label (new Rect (140, 60, 150, 20), "Map:");
					Popup.List (new Rect (140, 80, 150, 20), ref showLevelList, ref levelListEntry, new GUIContent (levelList [levelListEntry]), levelList, listStyle, delegate(int index) {
					});
					
					gameName = GUI.TextField (new Rect (130, 200, 150, 20), gameName);
					
					// Stays in step with the chosen mode because UpdateMapList refreshes gameMode
					// whenever the mode changes.
					GUI.DrawTexture (new Rect (314, 5, 256, 256), gameMode.levels [levelListEntry].thumbnail);
					
					
					if (GUI.Button (new Rect (370, 295, 100, 50), "Start Server")) {
						StartServer (gameName, gameModeListEntry, levelListEntry, true);
						hasSpawnedServerCharacter = false;
						SaveSettings ();
					}
				} else if (currentMenu == SubMenu.credits) {
					GUI.Box (new Rect (Screen.width / 2f - 200, Screen.height / 2f - 250, 400, 500), credits);
				}
			} else {
				if (GUI.Button (new Rect (10, 10, 100, 45), "Return to game")) {
					displayMenu = false;
					SaveSettings ();
				}
				
				// Leaves the network, loads scene 1 and destroys every PlayerInput left behind.
				if (GUI.Button (new Rect (10, 60, 100, 45), "Disconnect")) {
					Network.Disconnect ();
					ingame = false;
					isServer = false;
					
					Application.LoadLevel (1);
					PlayerInput[] players = (PlayerInput[])FindObjectsOfType (typeof(PlayerInput));
					foreach (PlayerInput player in players) {
						Destroy (player.gameObject);
						Destroy (player);
						localPlayer = null;
					}
				}
			}
			
			if (GUI.Button (new Rect (10, 210, 100, 40), "Fullscreen")) {
				Resolution r = Screen.currentResolution;
				Screen.SetResolution (r.width, r.height, true);
			}

			if (displayGameList) {
				HostData[] hostData = MasterServer.PollHostList ();
				GUILayout.BeginArea (new Rect (130, 10, 400, 600));
				GUILayout.BeginVertical ();

				// Each host's comment is the "mode@map" pair written by StartServer; for example,
				// "1@3" gives modeIndex 1 and mapIndex 3. A null, malformed or out-of-range
				// comment skips that host, so the indexing below cannot throw.
				foreach (HostData d in hostData) {
					if (d.comment == null) {
						continue;
					}
					string[] raw = d.comment.Split ('@');
					int modeIndex;
					int mapIndex;
					if (raw.Length < 2 ||
					    !int.TryParse (raw [0], out modeIndex) ||
					    !int.TryParse (raw [1], out mapIndex) ||
					    modeIndex < 0 || modeIndex >= gameModeList.Length ||
					    mapIndex < 0 || mapIndex >= gameModes [modeIndex].GetComponent<GameMode> ().levels.Count) {
						continue;
					}
					string mode = gameModeList [modeIndex];
					string map = gameModes [modeIndex].GetComponent<GameMode> ().levels [mapIndex].name;
					if (GUILayout.Button (d.gameName + " | " +
				    	mode + " @ " + map)) {
						Network.Connect (d);
					}
					GUILayout.Space (5);
				}
				GUILayout.EndVertical ();
				GUILayout.EndArea ();
			}

			if (displayConnectIP) {
				GUILayout.BeginArea (new Rect (130, 10, 300, 100));
				GUI.Box (new Rect (0, 0, 300, 100), "Connect to IP");
				ipString = GUI.TextField (new Rect (5, 20, 290, 30), ipString);
				if (GUI.Button (new Rect (50, 60, 200, 35), "Connect")) {
					// "somehost:7777" connects to somehost on port 7777. Any other shape,
					// including text with more than one colon, is passed whole with port 25002.
					string[] split = ipString.Split (':');
					int port;
					if (split.Length == 2 && int.TryParse (split [1], out port)) {
						Network.Connect (split [0], port);
					} else {
						Network.Connect (ipString, 25002);
					}
					displayConnectIP = false;
				}
				GUILayout.EndArea ();
			}

			GUI.Box (new Rect (Screen.width - 200, 10, 190, 400), "Game settings");

			GUI.Label (new Rect (Screen.width - 195, 40, 180, 20), "Nickname:");
			playerName = GUI.TextField (new Rect (Screen.width - 195, 60, 180, 20), playerName);
			// Nicknames are capped at 24 characters.
			if (playerName.Length > 24) {
				playerName = playerName.Substring (0, 24);
			}
			
			GUI.Label (new Rect (Screen.width - 195, 90, 190, 20), "Crosshair:");
			GUI.color = Color.red;
			// A top value of 1 and a bottom value of 0 make dragging a slider upward raise that
			// channel.
			crosshairColor.r = GUI.VerticalSlider (new Rect (Screen.width - 195, 110, 10, 50), crosshairColor.r, 1.0f, 0.0f);
			GUI.color = Color.green;
			crosshairColor.g = GUI.VerticalSlider (new Rect (Screen.width - 175, 110, 10, 50), crosshairColor.g, 1.0f, 0.0f);
			GUI.color = Color.blue;
			crosshairColor.b = GUI.VerticalSlider (new Rect (Screen.width - 155, 110, 10, 50), crosshairColor.b, 1.0f, 0.0f);
			GUI.color = Color.white;
			crosshairColor.a = GUI.VerticalSlider (new Rect (Screen.width - 135, 110, 10, 50), crosshairColor.a, 1f, 0f);
			GUI.color = crosshairColor;
			GUI.DrawTexture (new Rect (Screen.width - 100, 103, 64, 64), crosshairTexture);
			GUI.color = Color.white;
			
			GUI.Label (new Rect (Screen.width - 195, 170, 180, 20), "Mouse sensetivity:");
			// Rounded to one decimal place: a slider value of 7.46 becomes 74.6, then 75, then
			// 7.5.
			mouseSensitivity = Mathf.Round (GUI.HorizontalSlider (new Rect (Screen.width - 195, 190, 140, 12), mouseSensitivity, 0, 30) * 10) / 10;
			GUI.Label (new Rect (Screen.width - 45, 185, 40, 20), string.Empty + mouseSensitivity);
			invertMouse = GUI.Toggle (new Rect (Screen.width - 180, 203, 185, 15), invertMouse, "Invert Y-axis");
			
			GUI.Label (new Rect (Screen.width - 195, 230, 180, 20), "Player voice:");
			Popup.List (new Rect (Screen.width - 195, 250, 100, 20), ref showVoiceList, ref voiceListEntry, new GUIContent (voiceList [voiceListEntry]), voiceList, listStyle, delegate(int index) {
			});
			
			GUI.Label (new Rect (Screen.width - 195, 280, 180, 20), "Sound volume:");
			// The new volume reaches AudioListener only when SaveSettings runs.
			globalVolume = GUI.HorizontalSlider (new Rect (Screen.width - 195, 300, 180, 20), globalVolume, 0.0f, 1.0f);
		}

		if (ingame) {
			// This changes the shared label skin, so chat text sits against the bottom of its box,
			// and later labels inherit the alignment.
			GUI.skin.label.alignment = TextAnchor.LowerLeft;
			string chat = string.Join ("\n", chatMessages.ToArray ());
			if (writeChatMessage) {
				// Naming the field and refocusing it on every pass keeps typing in the chat box
				// while it is open.
				GUI.SetNextControlName ("ChatEntry");
				chatMessage = GUI.TextField (new Rect (5, Screen.height - 230, 300, 20), chatMessage);
				GUI.FocusControl ("ChatEntry");
			}
			
			GUI.Box (new Rect (0, Screen.height - 210, 310, 210), string.Empty);
			GUI.Label (new Rect (5, Screen.height - 205, 300, 200), chat);
		}

		// render weapon selector only if player is ingame
		if (ingame && displayMenu) {
			Popup.List (new Rect (Screen.width / 2f - 100, 10, 200, 20), ref showWeaponList, ref weaponListEntry, new GUIContent (weaponList [weaponListEntry]), weaponList, listStyle, delegate(int index) {
			});
		}
	}

    void UpdateMapList(int newIndex)
    {
        // Reads gameModeListEntry rather than its argument, and always resets the map choice to
        // the first level.
        gameMode = gameModes[gameModeListEntry].GetComponent<GameMode>();
        levelList = new string[gameMode.levels.Count];

        for (int i = 0; i < gameMode.levels.Count; i++)
        {
            levelList[i] = gameMode.levels[i].name;
        }

        levelListEntry = 0;
    }

    /// <summary>
    /// Order matters here: UpdateMapList zeroes levelListEntry, so the requested level is restored
    /// afterwards. The server accepts up to 8 connections on port 25002 and uses NAT when there is
    /// no public address. A registered host advertises "mode@level" for the game list to parse.
    /// </summary>
    void StartServer(string name, int _gameModeIndex, int levelIndex, bool registered)
    {
        gameModeIndex = _gameModeIndex;
        gameModeListEntry = _gameModeIndex;
        UpdateMapList(0);
        levelListEntry = levelIndex;

        Network.InitializeServer(8, 25002, !Network.HavePublicAddress());

        if (registered)
        {
            MasterServer.RegisterHost(GAME_NAME, name, gameModeIndex + "@" + levelIndex);
        }
    }

    void InitializeGameMode(GameObject prefab)
    {
        // Network instantiation replaces the prefab component reference with a live instance that
        // also exists on every peer.
        gameMode = ((GameObject)Network.Instantiate(prefab, Vector3.zero, Quaternion.identity, 0)).GetComponent<GameMode>();
    }

    void CreatePlayer()
    {
        GameObject fpsCharacter = (GameObject)Network.Instantiate(playerPrefab, Vector3.zero, Quaternion.identity, 0);
		localPlayer = fpsCharacter.GetComponent<PlayerInput> ();
		localPlayer.BroadcastNewName (playerName);
        ingame = true;
        displayMenu = false;
        SetupVoice(localPlayer);

        Debug.Log("Creating player.");

        // AllBuffered reaches this peer and any later joiner, so every peer, including this one,
        // queues the new player.
        networkView.RPC("RemotePlayerCreated", RPCMode.AllBuffered, localPlayer.networkView.viewID);
    }

    [RPC]
    void RemotePlayerCreated(NetworkViewID playerObjectID)
    {
        PlayerInput remote = NetworkView.Find(playerObjectID).GetComponent<PlayerInput>();

        bufferedJoiningPlayers.Enqueue(remote);
    }

    void SetupVoice(PlayerInput player)
    {
        // 1 selects female, 2 selects male2, and anything else selects male. Each list needs at
        // least three clips, in the order jump, damage, death.
        switch (voiceListEntry)
        {
            case 1:
                player.jumpSound = femaleSounds[0];
                player.damageSound = femaleSounds[1];
                player.deathSound = femaleSounds[2];
                break;
            case 2:
                player.jumpSound = male2Sounds[0];
                player.damageSound = male2Sounds[1];
                player.deathSound = male2Sounds[2];
                break;
			default: // case 0
                player.jumpSound = maleSounds[0];
                player.damageSound = maleSounds[1];
                player.deathSound = maleSounds[2];
                break;
        }
    }

    void OnServerInitialized()
    {
        isServer = true;
        // Runs once InitializeServer succeeds; it resets the prefix counter and loads the selected
        // map for everyone.
        Network.SetLevelPrefix(-1);
        nextLevelPrefix = 1;

        BroadcastLoadLevel(levelListEntry);
    }

    void BroadcastLoadLevel(int nextLevelIndex)
    {
        // Clears this view's earlier buffered RPCs, both level loads and RemotePlayerCreated, so
        // late joiners receive only the newest load.
        Network.RemoveRPCs(networkView.viewID);
        networkView.RPC("RemoteLoadLevel", RPCMode.AllBuffered, gameMode.levels[nextLevelIndex].internalName, nextLevelPrefix);

        nextLevelPrefix++;
    }

    [RPC]
    void RemoteLoadLevel(string name, int prefix)
    {
        // Sending on group 0 and the message queue stay paused until OnLevelWasLoaded, so messages
        // for the new level are not handled in the old scene.
        Application.LoadLevel(name);
        Network.SetLevelPrefix(prefix);
        Network.SetSendingEnabled(0, false);
        Network.isMessageQueueRunning = false;
    }

    void OnLevelWasLoaded(int index)
    {
        Network.SetSendingEnabled(0, true);
        Network.isMessageQueueRunning = true;

        // Only build indices above 1 start a match; Disconnect loads scene 1, which does not spawn
        // a player.
        if (index > 1)
        {
            if (isServer)
            {
                InitializeGameMode(gameModes[gameModeIndex]);
            }

            // Spawn points are collected again from the freshly loaded scene.
            spawnPoints = (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint));

            if (gameMode != null)
            {
                gameMode.LevelStart(Application.loadedLevelName);
            }

            CreatePlayer();
        }
    }

    void OnConnectedToServer()
    {
    }

    void OnPlayerConnected(NetworkPlayer player)
    {
        // A newly connected client is told which existing players are alive.
        foreach (PlayerInput p in (PlayerInput[])FindObjectsOfType(typeof(PlayerInput)))
        {
            if (!p.dead)
            {
                p.networkView.RPC("RemoteAlive", player);
            }
        }
    }

    /// <summary>
    /// Writes every setting to PlayerPrefs, applies the volume, and updates the local player's
    /// mouse sensitivity and voice if one exists.
    /// </summary>
    public void SaveSettings()
    {
        PlayerPrefs.SetString("PlayerName", playerName);

        PlayerPrefs.SetFloat("CrosshairR", crosshairColor.r);
        PlayerPrefs.SetFloat("CrosshairG", crosshairColor.g);
        PlayerPrefs.SetFloat("CrosshairB", crosshairColor.b);
        PlayerPrefs.SetFloat("CrosshairA", crosshairColor.a);
        PlayerPrefs.SetFloat("MouseSensitivity", mouseSensitivity);
        PlayerPrefs.SetInt("InvertMouse", invertMouse ? 1 : 0);
        PlayerPrefs.SetInt("VoiceIndex", voiceListEntry);

        PlayerPrefs.SetFloat("GlobalVolume", globalVolume);
        AudioListener.volume = globalVolume;

        if (localPlayer != null)
        {
            localPlayer.mouseX.sensitivityX = GetMouseSensitivity().x;
            localPlayer.mouseY.sensitivityY = GetMouseSensitivity().y;

            SetupVoice(localPlayer);
        }
    }

    public Vector2 GetMouseSensitivity()
    {
        // Inversion flips only Y: a sensitivity of 7 gives (7, -7).
        return new Vector2(mouseSensitivity, mouseSensitivity * (invertMouse ? -1 : 1));
    }

    public void PushLocalChatMessage(string message)
    {
        // Trims to 10 entries before adding, so the chat never holds more than 11 lines.
        while (chatMessages.Count > 10)
        {
            chatMessages.RemoveAt(0);
        }

        chatMessages.Add(message);
    }

    void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        if (msEvent == MasterServerEvent.RegistrationSucceeded)
        {
            PushLocalChatMessage("Server registered on master server list.");
        }
    }

    void OnDisconnectedFromServer()
    {
        Debug.Log("Disconnect");
    }

    void OnPlayerDisconnected(NetworkPlayer player)
    {
        PlayerInput[] playerInputs = (PlayerInput[])FindObjectsOfType(typeof(PlayerInput));

        PlayerInput playerToRemove = null;

        foreach (PlayerInput p in playerInputs)
        {
            // Finds the disconnecting peer's player and announces it to all peers, then removes
            // that peer's buffered RPCs and network objects.
            if (p.networkView.owner == player)
            {
                playerToRemove = p;
                break;
            }
        }

        if (playerToRemove != null)
        {
            networkView.RPC("RemotePlayerDisconnected", RPCMode.All, playerToRemove.networkView.viewID);
        }

        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
    }

    [RPC]
    void RemotePlayerDisconnected(NetworkViewID viewID)
    {
        PlayerInput p = NetworkView.Find(viewID).GetComponent<PlayerInput>();

        PushLocalChatMessage(p.name + " disconnected");
        // Marks the player as disconnected before telling the game mode it left.
        p.disconnected = true;

        gameMode.PlayerLeft(p);
    }
}
