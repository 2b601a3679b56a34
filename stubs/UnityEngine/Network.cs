// Part of the Unity 4 engine stand-in (own code, not Unity's): the legacy networking, one program a peer over
// loopback TCP, clients sending through the server; and the master server as a list in a file
// (STANDIN_MASTERSERVER) that the programs of one machine share.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute {}

	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError, CreateSocketOrThreadFailure, AlreadyConnectedToAnotherServer, ConnectionFailed }
	public enum NetworkDisconnection { LostConnection, Disconnected }
	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
	public enum MasterServerEvent { RegistrationFailedGameName, RegistrationFailedGameType, RegistrationFailedNoServer, RegistrationSucceeded, HostListReceived }

	public struct NetworkPlayer {
		internal int index;
		internal NetworkPlayer(int index) { this.index = index; }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).index == index; }
		public override int GetHashCode() { return index; }
		public override string ToString() { return index.ToString(); }
	}

	// Carries its owner. Scene views belong to the server and have negative numbers; 0 is unassigned.
	public struct NetworkViewID {
		internal int ownerIndex, id;
		internal NetworkViewID(int owner, int id) { ownerIndex = owner; this.id = id; }
		public NetworkPlayer owner { get { return new NetworkPlayer(ownerIndex); } }
		public bool isMine { get { return ownerIndex == Network.me; } }
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.ownerIndex == b.ownerIndex && a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
		public override bool Equals(object o) { return o is NetworkViewID && (NetworkViewID)o == this; }
		public override int GetHashCode() { return ownerIndex * 100003 + id; }
		public override string ToString() { return "ViewID " + ownerIndex + " " + id; }
	}

	public struct NetworkMessageInfo {
		public double timestamp;
		public NetworkPlayer sender;
		public NetworkView networkView;
	}

	public class HostData {
		public string gameType, gameName, comment;
		public string[] ip;
		public int port;
	}

	public class BitStream {
		internal List<object> values = new List<object>();
		int next;
		public bool isWriting { get; internal set; }
		public bool isReading { get { return !isWriting; } }
		void Value<T>(ref T v) {
			if (isWriting) values.Add(v);
			else v = (T)values[next++];
		}
		public void Serialize(ref bool value) { Value(ref value); }
		public void Serialize(ref int value) { Value(ref value); }
		public void Serialize(ref float value) { Value(ref value); }
		public void Serialize(ref Vector3 value) { Value(ref value); }
		public void Serialize(ref Quaternion value) { Value(ref value); }
		public void Serialize(ref NetworkViewID value) { Value(ref value); }
	}

	public class NetworkView : Behaviour {
		public Component observed;
		[NonSerialized] NetworkViewID id;
		public NetworkViewID viewID {
			get { return id; }
			set {
				id = value;
				if (value.id != 0) Network.views[value] = this;
			}
		}
		public NetworkPlayer owner { get { return id.owner; } }
		public bool isMine { get { return id.isMine; } }
		public static NetworkView Find(NetworkViewID viewID) {
			NetworkView view;
			return Network.views.TryGetValue(viewID, out view) && view != null ? view : null;
		}
		public void RPC(string name, RPCMode mode, params object[] args) { Network.Call(this, name, (int)mode, -1, args); }
		public void RPC(string name, NetworkPlayer target, params object[] args) { Network.Call(this, name, (int)RPCMode.Server, target.index, args); }
	}

	// Messages are arrays of values: {kind, ...}. 1 hello {player}; 2 RPC {mode, target, sender, time, view, name,
	// args...}; 3 instantiate {sender, time, prefab, position, rotation, view ids...}; 4 destroy {view};
	// 5 state {sender, time, view, values...}; 6 remove RPCs {view}; 7 destroy player objects {player}.
	public static class Network {
		internal static int me, sceneViews, port;
		internal static Dictionary<NetworkViewID, NetworkView> views = new Dictionary<NetworkViewID, NetworkView>();
		static int allocated, nextPlayer;
		static NetworkPeerType peer;
		static TcpListener listener;
		static List<Peer> peers = new List<Peer>();
		static List<object[]> buffer = new List<object[]>();
		static ConcurrentQueue<Item> inbox = new ConcurrentQueue<Item>();
		static List<Action> local = new List<Action>();

		public static float sendRate = 15f;
		public static bool isMessageQueueRunning = true;
		public static double time { get { return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency; } }
		public static bool isServer { get { return peer == NetworkPeerType.Server; } }
		public static bool isClient { get { return peer == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(me); } }
		/// <summary>
		/// This always returns false in this stub, unlike Unity, which checks the machine's own
		/// addresses.
		/// </summary>
		public static bool HavePublicAddress() { return false; }
		/// <summary>
		/// Both methods do nothing here. In Unity, the level prefix keeps messages of an earlier
		/// level from reaching the new one, and SetSendingEnabled stops sending to a group.
		/// </summary>
		public static void SetLevelPrefix(int prefix) {}
		public static void SetSendingEnabled(int group, bool enabled) {}

		internal static void Later(Action action) { local.Add(action); }
		internal static NetworkViewID SceneViewID() { return new NetworkViewID(0, -(Engine.building * 1000 + ++sceneViews)); }
		public static NetworkViewID AllocateViewID() { return new NetworkViewID(me, ++allocated); }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat) {
			if (peer != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			try {
				// The server listens on loopback only and ignores both the connection limit and
				// useNat. Unity listens on all interfaces and refuses players past the limit.
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			} catch (SocketException e) {
				Debug.LogError("Failed to initialize the server: " + e.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			TcpListener l = listener;
			Background(() => {
				while (true) inbox.Enqueue(new Item { client = l.AcceptTcpClient() });
			});
			peer = NetworkPeerType.Server;
			me = 0;
			port = listenPort;
			nextPlayer = 1;
			Later(() => Engine.Broadcast("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(HostData host) { return Connect(host.ip[0], host.port); }
		public static NetworkConnectionError Connect(string ip, int remotePort) {
			if (peer != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			peer = NetworkPeerType.Connecting;
			Background(() => {
				TcpClient c = new TcpClient();
				try {
					c.Connect(ip, remotePort);
				} catch (Exception) {
					c = null;
				}
				inbox.Enqueue(new Item { client = c, connecting = true });
			});
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect() {
			if (peer == NetworkPeerType.Disconnected) return;
			MasterServer.Unregister();
			if (listener != null) listener.Stop();
			listener = null;
			foreach (Peer p in peers) p.client.Close();
			peers.Clear();
			buffer.Clear();
			peer = NetworkPeerType.Disconnected;
			me = 0;
			Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		/// <summary>
		/// The group argument is ignored here, unlike Unity, which sends the instantiation in that
		/// group.
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group) {
			GameObject source = prefab as GameObject ?? ((Component)prefab).gameObject;
			List<object> m = new List<object> { 3, me, time, source.name, position, rotation };
			foreach (NetworkView v in source.GetComponentsInChildren<NetworkView>()) m.Add(AllocateViewID());
			object[] message = m.ToArray();
			GameObject made = Make(message);
			if (isServer) buffer.Add(message);
			Spread(message, null);
			return prefab is GameObject ? made : made.GetComponent(prefab.GetType());
		}

		static GameObject Make(object[] m) {
			return (GameObject)Object.Clone(Engine.FindPrefab((string)m[3]), (Vector3)m[4], (Quaternion)m[5], g => {
				NetworkView[] found = g.GetComponentsInChildren<NetworkView>();
				for (int i = 0; i < found.Length; i++) found[i].viewID = (NetworkViewID)m[6 + i];
			});
		}

		public static void Destroy(GameObject target) { Destroy(target.GetComponentsInChildren<NetworkView>()[0].viewID); }
		public static void Destroy(NetworkViewID viewID) { Handle(new object[] { 4, viewID }, null); }
		public static void RemoveRPCs(NetworkViewID viewID) { Handle(new object[] { 6, viewID }, null); }
		public static void RemoveRPCs(NetworkPlayer owner) { buffer.RemoveAll(m => Sender(m) == owner.index); }
		public static void DestroyPlayerObjects(NetworkPlayer owner) { Handle(new object[] { 7, owner.index }, null); }

		static int Sender(object[] m) { return (int)m[(int)m[0] == 2 ? 3 : 1]; }
		static bool Names(object[] m, NetworkViewID viewID) {
			if ((int)m[0] == 2) return (NetworkViewID)m[5] == viewID;
			return Array.IndexOf(m, viewID, 6) >= 0;
		}

		internal static void Call(NetworkView view, string name, int mode, int target, object[] args) {
			List<object> m = new List<object> { 2, mode, target, me, time, view.viewID, name };
			m.AddRange(args);
			Route(Decode(Encode(m.ToArray())), null);
		}

		// The server keeps buffered calls and passes each call on; clients send theirs through the server.
		static void Route(object[] m, Peer from) {
			RPCMode mode = (RPCMode)(int)m[1];
			int target = (int)m[2], sender = (int)m[3];
			bool everyone = target < 0 && mode != RPCMode.Server;
			bool withSender = target < 0 && (mode == RPCMode.All || mode == RPCMode.AllBuffered);
			if (isServer) {
				if (target < 0 && (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)) buffer.Add(m);
				foreach (Peer p in peers.ToArray()) {
					if (p.player != sender && (everyone || p.player == target)) p.Send(m);
				}
			} else if (from == null && isClient && target != me) {
				peers[0].Send(m);
			}
			bool here = from != null && !isServer || target == me || (sender == me ? withSender : everyone || mode == RPCMode.Server && target < 0);
			if (here) Invoke(m);
		}

		static void Invoke(object[] m) {
			NetworkView view = NetworkView.Find((NetworkViewID)m[5]);
			if (view == null) {
				Console.Error.WriteLine("RPC " + m[6] + ": no view " + m[5]);
				return;
			}
			object[] args = new object[m.Length - 6];
			Array.Copy(m, 7, args, 0, args.Length - 1);
			args[args.Length - 1] = new NetworkMessageInfo { timestamp = (double)m[4], sender = new NetworkPlayer((int)m[3]), networkView = view };
			bool found = false;
			foreach (Component c in view.gameObject.components.ToArray()) {
				if (c is MonoBehaviour) found |= Engine.Send(c, (string)m[6], args);
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + m[6] + "' does not exist in any script attached to " + view.gameObject.name);
		}

		static void Spread(object[] m, Peer from) {
			if (isServer) {
				foreach (Peer p in peers.ToArray()) {
					if (p != from) p.Send(m);
				}
			} else if (from == null && isClient) {
				peers[0].Send(m);
			}
		}

		static void Handle(object[] m, Peer from) {
			switch ((int)m[0]) {
			case 1:
				me = (int)m[1];
				peer = NetworkPeerType.Client;
				Engine.Broadcast("OnConnectedToServer");
				break;
			case 2:
				Route(m, from);
				break;
			case 3:
				Make(m);
				if (isServer) buffer.Add(m);
				Spread(m, from);
				break;
			case 4:
				NetworkView view = NetworkView.Find((NetworkViewID)m[1]);
				if (view != null) Object.Destroy(view.gameObject);
				buffer.RemoveAll(b => Names(b, (NetworkViewID)m[1]));
				Spread(m, from);
				break;
			case 5:
				view = NetworkView.Find((NetworkViewID)m[3]);
				if (view != null && !view.isMine && view.observed != null) {
					BitStream stream = new BitStream();
					stream.values.AddRange(m[4..]);
					Engine.Send(view.observed, "OnSerializeNetworkView", stream, new NetworkMessageInfo { timestamp = (double)m[2], sender = new NetworkPlayer((int)m[1]), networkView = view });
				}
				Spread(m, from);
				break;
			case 6:
				if (isServer) buffer.RemoveAll(b => (int)b[0] == 2 && Names(b, (NetworkViewID)m[1]));
				else Spread(m, from);
				break;
			case 7:
				foreach (NetworkView v in new List<NetworkView>(views.Values)) {
					if (v != null && v.owner.index == (int)m[1]) Object.Destroy(v.gameObject);
				}
				Spread(m, from);
				break;
			}
		}

		// Network messages in, at the start of each frame, while the message queue runs.
		internal static void Receive() {
			List<Action> actions = local;
			local = new List<Action>();
			foreach (Action a in actions) a();
			Item item;
			while (isMessageQueueRunning && inbox.TryDequeue(out item)) {
				if (item.connecting) Connected(item.client);
				else if (item.client != null) Accept(item.client);
				else if (!peers.Contains(item.from)) continue;
				else if (item.message != null) Handle(item.message, item.from);
				else Closed(item.from);
			}
		}

		static void Accept(TcpClient client) {
			if (!isServer) {
				client.Close();
				return;
			}
			Peer p = new Peer(client, nextPlayer++);
			peers.Add(p);
			p.Send(new object[] { 1, p.player });
			foreach (object[] m in buffer) p.Send(m);
			Engine.Broadcast("OnPlayerConnected", new NetworkPlayer(p.player));
		}

		static void Connected(TcpClient client) {
			if (client != null && peer == NetworkPeerType.Connecting) {
				peers.Add(new Peer(client, 0));
				return;
			}
			if (client != null) client.Close();
			peer = NetworkPeerType.Disconnected;
			Debug.LogError("Failed to connect to the server.");
			Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
		}

		static void Closed(Peer p) {
			peers.Remove(p);
			p.client.Close();
			if (isServer) {
				Engine.Broadcast("OnPlayerDisconnected", new NetworkPlayer(p.player));
				return;
			}
			peer = NetworkPeerType.Disconnected;
			me = 0;
			Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
		}

		// The observed component of each view this program owns writes its state sendRate times a second.
		internal static void SendState() {
			// The rate counts frames and assumes 60 frames a second, so sendRate 15 sends on every
			// fourth frame whatever the real frame rate. Unity goes by time.
			if (peers.Count == 0 || Time.frameCount % Mathf.Max(1, Mathf.RoundToInt(60f / sendRate)) != 0) return;
			foreach (KeyValuePair<NetworkViewID, NetworkView> pair in new List<KeyValuePair<NetworkViewID, NetworkView>>(views)) {
				NetworkView v = pair.Value;
				if (v == null || v.viewID != pair.Key) {
					views.Remove(pair.Key);
					continue;
				}
				if (!v.isMine || v.observed == null || v.gameObject.isAsset || !v.gameObject.activeInHierarchy) continue;
				BitStream stream = new BitStream { isWriting = true };
				Engine.Send(v.observed, "OnSerializeNetworkView", stream, new NetworkMessageInfo { timestamp = time, sender = player, networkView = v });
				List<object> m = new List<object> { 5, me, time, v.viewID };
				m.AddRange(stream.values);
				Spread(m.ToArray(), null);
			}
		}

		static void Background(Action action) {
			new Thread(() => {
				try {
					action();
				} catch (Exception) {
				}
			}) { IsBackground = true }.Start();
		}

		static byte[] Encode(object[] m) {
			MemoryStream bytes = new MemoryStream();
			BinaryWriter w = new BinaryWriter(bytes);
			w.Write(m.Length);
			foreach (object o in m) {
				if (o is int) { w.Write((byte)1); w.Write((int)o); }
				else if (o is float) { w.Write((byte)2); w.Write((float)o); }
				else if (o is bool) { w.Write((byte)3); w.Write((bool)o); }
				else if (o is string) { w.Write((byte)4); w.Write((string)o); }
				else if (o is byte[]) { w.Write((byte)5); w.Write(((byte[])o).Length); w.Write((byte[])o); }
				else if (o is Vector3) { Vector3 v = (Vector3)o; w.Write((byte)6); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
				else if (o is Quaternion) { Quaternion q = (Quaternion)o; w.Write((byte)7); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
				else if (o is NetworkViewID) { w.Write((byte)8); w.Write(((NetworkViewID)o).ownerIndex); w.Write(((NetworkViewID)o).id); }
				else if (o is NetworkPlayer) { w.Write((byte)9); w.Write(((NetworkPlayer)o).index); }
				else if (o is double) { w.Write((byte)10); w.Write((double)o); }
				else throw new ArgumentException("Can't send a " + (o == null ? "null" : o.GetType().Name) + " over the network");
			}
			return bytes.ToArray();
		}

		static object[] Decode(byte[] data) {
			BinaryReader r = new BinaryReader(new MemoryStream(data));
			object[] m = new object[r.ReadInt32()];
			for (int i = 0; i < m.Length; i++) {
				switch (r.ReadByte()) {
				case 1: m[i] = r.ReadInt32(); break;
				case 2: m[i] = r.ReadSingle(); break;
				case 3: m[i] = r.ReadBoolean(); break;
				case 4: m[i] = r.ReadString(); break;
				case 5: m[i] = r.ReadBytes(r.ReadInt32()); break;
				case 6: m[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
				case 7: m[i] = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
				case 8: m[i] = new NetworkViewID(r.ReadInt32(), r.ReadInt32()); break;
				case 9: m[i] = new NetworkPlayer(r.ReadInt32()); break;
				case 10: m[i] = r.ReadDouble(); break;
				default: throw new InvalidDataException();
				}
			}
			return m;
		}

		class Item {
			public Peer from;
			public object[] message;
			public TcpClient client;
			public bool connecting;
		}

		class Peer {
			internal int player;
			internal TcpClient client;
			NetworkStream stream;

			internal Peer(TcpClient client, int player) {
				this.client = client;
				this.player = player;
				client.NoDelay = true;
				stream = client.GetStream();
				Background(() => {
					try {
						BinaryReader r = new BinaryReader(stream);
						while (true) inbox.Enqueue(new Item { from = this, message = Decode(r.ReadBytes(r.ReadInt32())) });
					} finally {
						inbox.Enqueue(new Item { from = this });
					}
				});
			}

			internal void Send(object[] m) {
				byte[] data = Encode(m);
				try {
					stream.Write(BitConverter.GetBytes(data.Length));
					stream.Write(data);
				} catch (Exception) {
				}
			}
		}
	}

	public static class MasterServer {
		static string path = Environment.GetEnvironmentVariable("STANDIN_MASTERSERVER") ?? Path.Combine(Path.GetTempPath(), "standin-masterserver.txt");
		static List<HostData> hosts = new List<HostData>();
		static string entry;

		static List<string> Entries() { return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>(); }

		// The entry carries the server's process, so that a list never shows a program that has ended.
		public static void RegisterHost(string gameType, string gameName, string comment) {
			if (!Network.isServer) {
				Network.Later(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer));
				return;
			}
			Unregister();
			entry = string.Join("\t", gameType, Network.port, gameName, comment, Environment.ProcessId);
			File.AppendAllLines(path, new string[] { entry });
			Network.Later(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded));
		}

		internal static void Unregister() {
			if (entry == null) return;
			List<string> lines = Entries();
			lines.Remove(entry);
			File.WriteAllLines(path, lines);
			entry = null;
		}

		/// <summary>
		/// The list is read at once from the file, and no HostListReceived event is sent. Unity
		/// fetches the list in the background and sends OnMasterServerEvent when it arrives.
		/// </summary>
		public static void RequestHostList(string gameType) {
			hosts.Clear();
			foreach (string line in Entries()) {
				string[] f = line.Split('\t');
				if (f.Length == 5 && f[0] == gameType && Running(f[4])) hosts.Add(new HostData { gameType = f[0], port = int.Parse(f[1]), gameName = f[2], comment = f[3], ip = new string[] { "127.0.0.1" } });
			}
		}

		static bool Running(string pid) {
			try {
				return !Process.GetProcessById(int.Parse(pid)).HasExited;
			} catch (Exception) {
				return false;
			}
		}

		public static HostData[] PollHostList() { return hosts.ToArray(); }
	}
}
