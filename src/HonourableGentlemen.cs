/*
 * Runs a round-based mode that keeps per-player scores and flies a VTOL along Bezier curves to a
 * landing zone and back out. Start finds six named scene markers, builds an inbound and an
 * outbound curve, spawns the VTOL and starts a round. Update counts the round timer down,
 * activates the VTOL, advances a path ratio and places and turns the craft from it. Scores live in
 * scoreTable, which is filled from the player list; the server sends each change to all peers
 * through RemoteSetScore and sends the full table to remote players who join.
 */
using UnityEngine;
using System.Collections.Generic;

public class HonourableGentlemen : GameMode {

	public float vtolApproachTime = 20;
	public GameObject vtolPrefab;

	private Dictionary<PlayerInput,int> scoreTable;
	private VTOL vtol;
	private Transform vtolStart;
	private Transform vtolInbound;
	private Transform vtolApproach;
	private Transform vtolLZ;
	private Transform vtolLeave;
	private Transform vtolEnd;
	private float vtolSpeed;
	private bool vtolApproaching = true;
	private bool vtolActive;
	private float vtolPathRatio;
	private const float vtolAlignSpeed = 10f;

	private float roundTime;
	private float landTime = 10;
	private float roundDuration = 30f;

	private BezierCurve inboundCurve;
	private BezierCurve outboundCurve;

	private Vector3 lastVtolPosition = Vector3.zero;

	protected override void Awake(){
		base.Awake ();
		Debug.Log ("TEST");
		scoreTable = new Dictionary<PlayerInput, int>();
	}

	protected override void Start () {
		base.Start ();

		vtolStart = GameObject.Find ("_VTOL Start").transform;
		vtolInbound = GameObject.Find ("_VTOL Inbound").transform;
		vtolApproach = GameObject.Find ("_VTOL Approach").transform;
		vtolLZ = GameObject.Find ("_VTOL LZ").transform;
		vtolLeave = GameObject.Find ("_VTOL Leave").transform;
		vtolEnd = GameObject.Find ("_VTOL End").transform;

		List<BezierNode> inboundNodes = new List<BezierNode> ();
		List<BezierNode> outboundNodes = new List<BezierNode> ();

		inboundNodes.Add (BezierNode.FromPosition (vtolStart.position));
		inboundNodes.Add (BezierNode.FromPosition (vtolInbound.position));
		inboundNodes.Add (BezierNode.FromPosition (vtolApproach.position));
		inboundNodes.Add (BezierNode.FromPosition (vtolLZ.position));
		
		outboundNodes.Add (BezierNode.FromPosition (vtolLZ.position));
		outboundNodes.Add (BezierNode.FromPosition (vtolLeave.position));
		outboundNodes.Add (BezierNode.FromPosition (vtolEnd.position));

		inboundCurve = new BezierCurve (3, inboundNodes);
		outboundCurve = new BezierCurve (3, outboundNodes);

		vtol = (Instantiate (vtolPrefab) as GameObject).GetComponent<VTOL>();
		// Path ratio gained per second, so one pass takes vtolApproachTime seconds; for 20 that is
		// 0.05 per second.
		vtolSpeed = 1f / vtolApproachTime;

		NewRound ();
	}

	private void NewRound(){
		vtol.gameObject.active = false;
		vtolActive = false;
		roundTime = roundDuration;
	}

	private void Update () {
		if (Input.GetKey (KeyCode.P)) {
			Time.timeScale = 10f;
		} else {
			Time.timeScale = 1f;
		}
		roundTime -= Time.deltaTime;

		// With the defaults (30, 10, 20), roundTime drops below 30 on the first frame, so the VTOL
		// activates at once, lands after 20 seconds and waits about 10 more.
		if (!vtolActive && roundTime < landTime + vtolApproachTime) {
			ActivateVtol();
		} else if (vtolApproaching && roundTime < 0) {
			vtolApproaching = false;
			vtolPathRatio = 1f;
			vtol.landed = false;
		}
		
		vtol.gameObject.active = vtolActive;
		if (vtolActive && !vtol.landed){
			if (vtolApproaching){
				vtolPathRatio += vtolSpeed * Time.deltaTime;
			} else {
				vtolPathRatio -= vtolSpeed * Time.deltaTime;
			}

			vtolPathRatio = Mathf.Clamp01 (vtolPathRatio);
			if (vtolApproaching){
				vtol.transform.position = inboundCurve.Get(Mathf.SmoothStep(0f, 1f, vtolPathRatio)).ToPosition();
			} else {
				vtol.transform.position = outboundCurve.Get(Mathf.SmoothStep(0f, 1f, 1f - vtolPathRatio)).ToPosition();
			}
			Vector3 flightPath = (vtol.transform.position - lastVtolPosition);
			// Scales the climb by the previous frame's verticalRatio, which the next line then
			// replaces.
			flightPath.y *= vtol.verticalRatio;
			// Gives 1 for ratios up to about 0.47 and 0 from 0.8 on; for example 0.7 gives 0.3.
			vtol.verticalRatio = Mathf.Clamp01 (3f * (0.8f - vtolPathRatio));
			
			// Below 0.7 the nose follows the flight path; above it the craft turns at most 10
			// degrees per second, toward the landing pose inbound or toward the path outbound.
			if (vtolPathRatio < 0.7f){
				vtol.transform.rotation = Quaternion.LookRotation(flightPath, Vector3.up);
			} else {
				if (vtolApproaching){
					vtol.transform.rotation = Quaternion.RotateTowards(vtol.transform.rotation, vtolLZ.transform.rotation, vtolAlignSpeed * Time.deltaTime);
				} else {
					vtol.transform.rotation = Quaternion.RotateTowards(vtol.transform.rotation, Quaternion.LookRotation(flightPath, Vector3.up), vtolAlignSpeed * Time.deltaTime);
				}
			}

			lastVtolPosition = vtol.transform.position;

			vtol.landed = vtolPathRatio >= 1f;
			// Snaps to the exact landing pose; while landed the movement block is skipped until
			// the round time ends.
			if (vtolApproaching && vtol.landed){
				vtol.transform.rotation = vtolLZ.transform.rotation;
				vtol.transform.position = vtolLZ.transform.position;
			}
		}
	}

	public void ActivateVtol() {
		vtolActive = true;
		// Places the VTOL in the same frame, which also takes Time.deltaTime off roundTime a
		// second time.
		this.Update ();
	}

	// Called by PlayerInput when player dies
	public override void PlayerDies(PlayerInput player, PlayerInput killer){
		base.PlayerDies (player, killer);
		
		// Assign and netword points
		if (game.isServer){
			// A kill earns the killer one point and a self-kill costs one; the new value comes
			// from the server's table and is sent to all peers.
			if (player != killer){
				networkView.RPC("RemoteSetScore", RPCMode.All,  killer.networkView.viewID, scoreTable[killer]+1);
			} else {
				networkView.RPC("RemoteSetScore", RPCMode.All, player.networkView.viewID, scoreTable[player]-1);
			}
		}
	}
		
	// Sets Score in local system
	[RPC] private void RemoteSetScore(NetworkViewID viewID, int newScore){
		scoreTable [PlayerInput.FromViewID (viewID)] = newScore;
	}
	
	public override void PlayerLeft(PlayerInput player){
		base.PlayerLeft (player);
		scoreTable.Remove (player);
	}
	
	public override void PlayerJoined(PlayerInput player){
		base.PlayerJoined (player);
		// Send newly connected player score table
		if (!player.isLocal && game.isServer) {
			foreach(PlayerInput input in scoreTable.Keys){
				if (input != player){
					// Sent only to the joining player's owner, one call per other player.
					networkView.RPC("RemoteSetScore", player.networkView.owner, input.networkView.viewID, scoreTable[input]);
				}
			}
		}
	}
	
	// Add players into the score table.
	protected override void UpdatePlayerList(){
		base.UpdatePlayerList ();
		foreach (PlayerInput player in players) {
			// New players start at 0; players already in the table keep their scores when the list
			// is rebuilt.
			if (!scoreTable.ContainsKey (player)) {
				scoreTable.Add (player, 0);
			}
		}
	}
	
	protected override void OnGUI () {
		base.OnGUI();


		
	}

	public override void ScoreBoard(){
		base.ScoreBoard ();
		GUI.Label (new Rect (10f, 3, 300, 20), "Player");
		GUI.Label (new Rect (300, 3, 300, 20), "Score");
		
		// Rows sit 20 pixels apart, so the first player row is drawn at y 33.
		float count = 10f;
		foreach (PlayerInput player in scoreTable.Keys) {
			count += 20;
			GUI.Label (new Rect (10, count+3, 300, 20), player.name);
			GUI.Label (new Rect (300, count+3, 300, 20), scoreTable[player]+"");
		}
	}

}
