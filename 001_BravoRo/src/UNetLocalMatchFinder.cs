/*
 * Makes this device discoverable for a local match and handles opponents who ask to join.
 * StartProcess opens a UNet host and adds two UNetLocalDiscovery components on the same port. One
 * advertises the identifier, name and team id as tab-separated text from the host socket. The
 * other listens and reports each other device's broadcast through OnMatchFound. A device that
 * connects sends a join request, which OnData turns into matchInfo for the join handler; the
 * accept or reject goes back to remotePeerId. RefreshInfo restarts the broadcast with new details,
 * and StopProcess tears everything down.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This handles the background side of finding a local match...
/// </summary>
public class UNetLocalMatchFinder : MonoBehaviour, INetworkListner {
	private static UNetLocalMatchFinder instance = null;
	public enum EPacketType {
		JoinRequest
	}

	#region Data
	private INetworkInterface networkInterface;

	/// <summary>
	/// Public, so Unity can override it per instance; broadcasting and listening share this one
	/// port.
	/// </summary>
	public int port = 29001;
	public static Action<UNetMatchInfo> OnMatchFound;

	private string identifier = string.Empty;
	private string displayName = string.Empty;
	private int teamId = -1;
	private UNetLocalDiscovery localDiscoveryBroadcaster;
	private UNetLocalDiscovery localDiscoveryListener;

	//Request for an incomming match request...
	private int remotePeerId = -1; //Request queue...
	/// <summary>
	/// The pending join request, non-null from OnData until the handler's response is sent.
	/// </summary>
	private UNetMatchInfo matchInfo;

	public delegate void OnMatchJoinRequestDelegate (UNetMatchInfo info, Action <bool> onResponse);
	private OnMatchJoinRequestDelegate onMatchJoinRequest;
	#endregion

	#region Singleton
	private void Awake () {
		instance = this;
	}

	public static bool Exists () {
		return instance != null;
	}

	private static void Validate () {
		if (instance == null) {
			throw new System.Exception ("No UNetLocalMatchFinder instance!");
		}
	}
	#endregion

	#region Methods
	public static bool StartProcess (string identifier, string displayName, int teamId, OnMatchJoinRequestDelegate onJoinRequest) {
		Validate ();
		return instance.StartProcessInternal (identifier, displayName, teamId, onJoinRequest);
	}
	private bool StartProcessInternal (string identifier, string displayName, int teamId, OnMatchJoinRequestDelegate onJoinRequest) {
		// A non-null networkInterface means the process is running; StopProcessInternal clears it
		// so this can run again.
		if (networkInterface != null) {
			Debug.LogError ("MatchFinder => Already started the process!");
			return false;
		}

		networkInterface = NetworkFactory.CreateUNetInterface (this);
		if (!networkInterface.CreateHost ("MATCH FINDER", 0, 2)) {
			Debug.LogError ("MatchFinder => Failed to start match finder host!");
			return false;
		}

		if (onJoinRequest == null) {
			Debug.LogError ("MatchFinder => Must have a JoinRequest handler set!");
			return false;
		}
		this.identifier = identifier;
		this.displayName = displayName;
		this.teamId = teamId;
		onMatchJoinRequest = onJoinRequest;

		localDiscoveryBroadcaster = gameObject.AddComponent <UNetLocalDiscovery> ();
		// Sent from the host socket, so the address and port a listener gets back identify this
		// finder host.
		if (!localDiscoveryBroadcaster.StartBroadCast (port, networkInterface.socketId, BuildBroadCastData (displayName, teamId))) {
			Debug.LogError ("MatchFinder => Failed to start broad casting!");
			return false;
		}

		localDiscoveryListener = gameObject.AddComponent <UNetLocalDiscovery> ();
		if (!localDiscoveryListener.StartListen (port, OnFoundOpponent)) {
			Debug.LogError ("MatchFinder => Failed to start listening!");
			return false;
		}

		return true;
	}

	public static void StopProcess () {
		Validate ();
		instance.StopProcessInternal ();
	}
	private void StopProcessInternal () {
		if (networkInterface == null) {
			Debug.LogError ("MatchFinder => Process has not been started");
			return;
		}

		//Stop the finder host
		// Disconnected before release, as the match client does: the released object's socket only closes
		// at the end of the frame, so a finder restarted in the same frame (a failed challenge) could not
		// otherwise bind its port.
		networkInterface.Disconnect ();
		networkInterface = null;
		NetworkFactory.Release ();

		//Stop the local discovery
		localDiscoveryBroadcaster.Stop ();
		localDiscoveryListener.Stop ();

		//Destroy the discovery components...
		Destroy (localDiscoveryBroadcaster);
		Destroy (localDiscoveryListener);
	}

	public static void RefreshInfo (string displayName, int teamId, Action <bool> onDone) {
		Validate ();
		instance.StartCoroutine (instance.RefreshInfoInternalRoutine (displayName, teamId, onDone));
	}

	private IEnumerator RefreshInfoInternalRoutine (string displayName, int teamId, Action <bool> onDone) {

		if (networkInterface == null) {
			Debug.LogError ("MatchFinder => Process has not been started");
			if (onDone != null) {
				onDone (false);
			}
			yield break;
		}

		// More than one active peer is treated as a queued joiner, and the broadcast is left
		// unchanged while one waits.
		if (networkInterface.activePeers.Count > 1) {
			Debug.LogWarning ("Have a queued player, can't update now...");
			if (onDone != null) {
				onDone (false);
			}
			yield break;
		}

		localDiscoveryBroadcaster.Stop ();
		// The new broadcast starts only after NetworkTransport reports the old one has fully
		// stopped, checked once per frame.
		while (NetworkTransport.IsBroadcastDiscoveryRunning ()) {
			yield return new WaitForEndOfFrame ();
		}

		if (!localDiscoveryBroadcaster.StartBroadCast (port, networkInterface.socketId, BuildBroadCastData (displayName, teamId))) {
			Debug.LogError ("MatchFinder => Failed to start broad casting!");
			if (onDone != null) {
				onDone (false);
			}
			yield break;
		}

		// Stored only after the new broadcast has started; on failure the old values remain, while
		// nothing is being broadcast.
		this.displayName = displayName;
		this.teamId = teamId;
		if (onDone != null) {
			onDone (true);
		}
	}

	private string BuildBroadCastData (string displayName, int teamId) {
		// Example: identifier id1, name Player and team 12 become id1, Player and 12 joined by tab
		// characters, which ExtractBroadcastData splits back apart.
		return string.Format ("{0}\t{1}\t{2}", identifier, displayName, teamId);
	}
	private bool ExtractBroadcastData (string data, out string identifier, out string displayName, out int teamId) {
		try {
			// Fewer than three fields or a non-numeric team id throws, is logged, and returns
			// false with empty strings and team -1.
			string[] items = data.Split ('\t');
			identifier = items [0];
			displayName = items [1];
			teamId = Convert.ToInt32 (items [2]);

			return true;
		} catch (System.Exception e) {
			Debug.LogError (data + "\n" + e);
			//Invalid data...
			identifier = string.Empty;
			displayName = string.Empty;
			teamId = -1;
		}

		return false;
	}

	private void OnFoundOpponent (string host, int port, string data) {
		int teamId = -1;
		string identifier = string.Empty;
		string displayName = string.Empty;

		if (!ExtractBroadcastData (data, out identifier, out displayName, out teamId)) {
			Debug.LogError ("Failed to extract broadcast data from: " + data);
			return;
		}

		if (this.identifier == identifier) {
			//Same device, same database... won't really work as an opponent can't be a team player...
			return;
		}

		// readyTimeStamp records the seconds since the level loaded at the moment the broadcast
		// was heard.
		OnMatchFound (new UNetMatchInfo ()
			{
				isActive = true,
				opponent = MultiplayerMatchHandler.FindOpponent (true, identifier,
																 true, OpponentBase.EIdentifierType.DeviceId,
																 displayName),
				hostname = host,
				port = port,
				teamId = teamId,
				readyTimeStamp = Time.timeSinceLevelLoad
			});
	}
	#endregion

	#region INetworkListner
	public void OnClientConnect (bool isLocal, int connectionId) {
		if (!isLocal) {
			// Only the latest remote connection is kept, and OnData's response goes to it.
			remotePeerId = connectionId;
		}
	}
	public void OnClientDisconnect (bool isLocal, int connectionId) {
		// With a request pending, the handler is called again with a null response action, so it
		// can't reply to the lost peer.
		if (!isLocal && matchInfo != null) {
			//We don't have a peer now, reject...
			onMatchJoinRequest (matchInfo, null);
		}
	}

	public void OnData (short type, NetworkReader reader) {
		//Data type ignored as we only have request messages...
		UNetLocalMatchClient.JoinRequestMessage msg = new UNetLocalMatchClient.JoinRequestMessage ();
		msg.Deserialize (reader);

		matchInfo = new UNetMatchInfo ()
		{
			isActive = true,
			opponent = MultiplayerMatchHandler.FindOpponent (true, msg.identifier,
															 true, OpponentBase.EIdentifierType.DeviceId,
															 msg.displayName),
			teamId = msg.teamId,
			readyTimeStamp = Time.timeSinceLevelLoad
		};

		// The handler may answer later. The response goes out only if the interface still has an
		// active peer, and matchInfo is cleared only after sending.
		onMatchJoinRequest (matchInfo, (bool accepted) => {

			if (networkInterface.activePeers.Count < 1) {
				//Lost the remote side
				return;
			}

			UNetLocalMatchClient.JoinResponseMessage response = new UNetLocalMatchClient.JoinResponseMessage ()
			{
				acceptRequest = accepted,
				identifier = identifier,
				displayName = displayName,
				teamId = teamId
			};

			//Send response to finder...
			networkInterface.Send (response, DeliveryIntent.RELIABLE, remotePeerId);

			//No longer have a request...
			matchInfo = null;
		});

	}
	#endregion
}
