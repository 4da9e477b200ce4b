/*
 * Joins a local match by connecting to another device's match finder host and asking to play.
 * Connect stores the join details and opens a UNet client interface with this object as its
 * listener. When the remote connection is reported, OnClientConnect sends a JoinRequestMessage.
 * Whatever the host sends back is read in OnData as a JoinResponseMessage and handed to the stored
 * callback. Disconnect closes and releases the interface.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Handles the client side local connection, using the Match Finder as a host connection...
/// </summary>
public class UNetLocalMatchClient : MonoBehaviour, INetworkListner {
	/// <summary>
	/// Set in Awake; the static entry points throw through Validate until a component has woken.
	/// </summary>
	private static UNetLocalMatchClient instance = null;
	#region Data
	private INetworkInterface networkInterface;

	private string identifier = string.Empty;
	private string displayName = string.Empty;
	private int teamId = -1;
	private bool isManualConnect = false;
	private Action <JoinResponseMessage> onRequestResponse;
	#endregion

	#region Network Messages
	public class JoinRequestMessage : INetworkMessage {
		public short type {
			get {
				return (short)NetworkingMessageTypes.RequestJoin;
			}
			set {
				throw new UnityEngine.UnityException ("Can't alter message type!");
			}
		}

		public string identifier {
			get;
			set;
		}
		public string displayName {
			get;
			set;
		}
		public int teamId {
			get;
			set;
		}
		public bool isManualConnect {
			get;
			set;
		}

		/// <summary>
		/// Writes identifier, team id and manual flag, and Deserialize reads them back in that
		/// order.
		/// </summary>
		public bool Serialize (NetworkWriter writer) {
			writer.Write (identifier);
			writer.Write (teamId);
			writer.Write (isManualConnect);
			return true;
		}
		public bool Deserialize (NetworkReader reader) {
			identifier = reader.ReadString ();
			teamId = reader.ReadInt32 ();
			isManualConnect = reader.ReadBoolean ();
			return true;
		}
	}

	public class JoinResponseMessage : INetworkMessage {
		public short type {
			get {
				return (short)NetworkingMessageTypes.RequestJoin;
			}
			set {
				throw new UnityEngine.UnityException ("Can't alter message type!");
			}
		}

		public bool acceptRequest {
			get;
			set;
		}
		public string identifier {
			get;
			set;
		}
		public string displayName {
			get;
			set;
		}
		public int teamId {
			get;
			set;
		}

		/// <summary>
		/// The accept flag goes first, and the other fields follow only when it is true, so a
		/// rejection is a single boolean.
		/// </summary>
		public bool Serialize (NetworkWriter writer) {
			writer.Write (acceptRequest);
			if (acceptRequest) {
				writer.Write (identifier);
				writer.Write (displayName);
				writer.Write (teamId);
			}
			return true;
		}
		public bool Deserialize (NetworkReader reader) {
			acceptRequest = reader.ReadBoolean ();
			if (acceptRequest) {
				identifier = reader.ReadString ();
				displayName = reader.ReadString ();
				teamId = reader.ReadInt32 ();
			}
			return true;
		}
	}
	#endregion Network Messages


	#region Singleton
	private void Awake () {
		instance = this;
	}

	public static bool Exists () {
		return instance != null;
	}

	private static void Validate () {
		if (instance == null) {
			throw new System.Exception ("No UNetLocalMatchClient instance!");
		}
	}
	#endregion

	#region Methods
	public static bool Connect (string identifier, string displayName, int teamId, string hostname, int port, bool isManualConnect, Action<JoinResponseMessage> onRequestResponse) {
		Validate ();

		return instance.ConnectInternal (identifier, displayName, teamId, hostname, port, isManualConnect, onRequestResponse);
	}
	private bool ConnectInternal (string identifier, string displayName, int teamId, string hostname, int port, bool isManualConnect, Action <JoinResponseMessage> onRequestResponse) {

		// Refuses while NetworkFactory still reports an interface; that interface must be released
		// first.
		if (NetworkFactory.InterfaceExists ()) {
			Debug.LogError ("Network interface already exists, must be released before starting the local match client!");
			return false;
		}

		if (onRequestResponse == null) {
			Debug.LogError ("Can't setup a client connect without a request response callback!");
			return false;
		}

		this.identifier = identifier;
		this.displayName = displayName;
		this.teamId = teamId;
		this.isManualConnect = isManualConnect;
		this.onRequestResponse = onRequestResponse;

		// The join outcome arrives later through onRequestResponse, not in this return value.
		networkInterface = NetworkFactory.CreateUNetInterface (this);
		return networkInterface.Connect (hostname, port, string.Empty);
	}

	public static void Disconnect () {
		Validate ();
		instance.DisconnectInternal ();
	}
	private void DisconnectInternal () {

		if (networkInterface == null) {
			Debug.LogError ("No interface exists...");
			return;
		}

		// Disconnect runs before Release, the same order StopProcess in the match finder uses.
		networkInterface.Disconnect ();
		NetworkFactory.Release ();
	}
	#endregion

	#region INetworkListner
	public void OnClientConnect (bool isLocal, int connectionId) {
		//Send join request...
		if (!isLocal) {
			// Only a remote connection triggers the request, which is sent reliably on that
			// connection id.
			JoinRequestMessage message = new JoinRequestMessage ()
			{
				identifier = identifier,
				displayName = displayName,
				teamId = teamId,
				isManualConnect = isManualConnect
			};

			networkInterface.Send (message, DeliveryIntent.RELIABLE, connectionId);
		}
	}
	public void OnClientDisconnect (bool isLocal, int connectionId) {
	}
	public void OnData (short type, NetworkReader reader) {
		// The message type is not checked: every incoming message is read as a join response.
		JoinResponseMessage response = new JoinResponseMessage ();
		response.Deserialize (reader);

		// onRequestResponse is non-null here because ConnectInternal rejects a null callback.
		onRequestResponse (response);
	}
	#endregion
}
