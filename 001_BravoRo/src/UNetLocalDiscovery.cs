/*
 * Runs UNet LAN broadcast discovery in one of two roles, chosen by whether a payload string is
 * given. With a payload, it advertises that text from an existing host socket. Without one, it
 * opens its own socket on the broadcast port, and a coroutine polls it, decoding each broadcast as
 * UTF-8 and passing the sender's address, port and text to the callback. Stop undoes whichever
 * role was started.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;


public class UNetLocalDiscovery : MonoBehaviour {

	private bool isHost;
	private int socketId = -1;

	/// <summary>
	/// Receives both raw packets and broadcast payloads; a broadcast message can fill at most these
	/// 1024 bytes.
	/// </summary>
	private byte[] buffer = new byte [1024];

	private Action<string,int,string> onBroadcastFound;


	public bool StartBroadCast (int broadCastPort, int hostSocketId, string data) {
		return StartInternal (broadCastPort, hostSocketId, data);
	}
	public bool StartListen (int broadCastPort, Action<string, int, string> onFound) {
		onBroadcastFound = onFound;
		return StartInternal (broadCastPort, -1, null);
	}

	private bool StartInternal (int broadCastPort, int hostSocketId, string data) {

		if (!NetworkTransport.IsStarted) {
			NetworkTransport.Init ();
		}

		byte error;

		// A null or empty payload selects the listening path, even when the call comes through
		// StartBroadCast.
		if (!string.IsNullOrEmpty (data)) {
			isHost = true;
			byte[] payload = Encoding.UTF8.GetBytes (data);
			NetworkTransport.StartBroadcastDiscovery (hostSocketId,
												      broadCastPort,
												      UNetNetwork.BroadcastSettings.key,
												      UNetNetwork.BroadcastSettings.version,
												      UNetNetwork.BroadcastSettings.subVersion,
												      payload, payload.Length, UNetNetwork.BroadcastSettings.timeout,
												      out error);
		} else {
			isHost = false;
			//Client gets it's own socket...
			ConnectionConfig config = new ConnectionConfig ();
			config.AddChannel (QosType.Reliable);

			// The socket is bound to the broadcast port itself, with room for one connection, so
			// broadcasts sent to that port reach it.
			socketId = NetworkTransport.AddHost (new HostTopology (config, 1), broadCastPort);
			NetworkTransport.SetBroadcastCredentials (socketId,
													  UNetNetwork.BroadcastSettings.key,
													  UNetNetwork.BroadcastSettings.version,
													  UNetNetwork.BroadcastSettings.subVersion,
													  out error);

			StartCoroutine (ReceiveRoutine ());
		}

		// error is set on both paths, so this one check covers both broadcasting and listening.
		if (error != (byte)NetworkError.Ok) {
			Debug.LogError ("Failed to start finding a broadcast! Error: " + error);
			return false;
		}

		return true;
	}

	private IEnumerator ReceiveRoutine () {
		//First wait until we have a valid socket...
		while (socketId == -1) {
			yield return new WaitForEndOfFrame ();
		}

		bool wait = false;
		while (true) {
			int connectionId;
			int channelId;
			int receivedSize;
			byte error;

			NetworkEventType networkEvent = NetworkTransport.ReceiveFromHost (socketId,
																			  out connectionId,
																			  out channelId,
																			  this.buffer,
																			  this.buffer.Length,
																			  out receivedSize,
																			  out error);

			// Any error ends the coroutine, and listening doesn't resume until it is started
			// again.
			if (error != (byte)NetworkError.Ok) {
				Debug.LogError ("UNetLocalDiscovery::Update/ReceiveFromHost => Failed! Error: " + error);
				break;
			}

			if (networkEvent == NetworkEventType.BroadcastEvent) {
				//Extract info...
				string address;
				int port;

				NetworkTransport.GetBroadcastConnectionInfo (socketId, out address, out port, out error);
				if (error != (byte)NetworkError.Ok) {
					Debug.LogError ("UNetLocalDiscovery::Update/GetBroadcastConnectionInfo => Failed! Error: " + error);
					break;
				}

				int receivedMessageSize = 0;
				// The whole buffer is decoded into a string, so clearing it first keeps bytes from
				// a longer earlier message out of this result.
				Array.Clear (buffer, 0, buffer.Length);
				NetworkTransport.GetBroadcastConnectionMessage (socketId, this.buffer,
																buffer.Length, out receivedMessageSize,
																out error);

				if (error != (byte)NetworkError.Ok) {
					Debug.LogError ("UNetLocalDiscovery::Update/GetBroadcastConnectionMessage => Failed! Error: " + error);
					break;
				}

				if (onBroadcastFound != null) {
					onBroadcastFound (address, port, Encoding.UTF8.GetString (buffer));
				}
			}

			//We keep one frame between messages, so we don't interrupt the most recent one...
			wait = !wait;
			// Yields only on every other pass: the first pass waits a frame, and after that each
			// frame gets two polls.
			if (wait) {
				yield return new WaitForEndOfFrame ();
			}
		}
	}

	/// <summary>
	/// The broadcaster stops the global broadcast discovery; the listener removes its own socket.
	/// </summary>
	public void Stop () {
		if (isHost) {
			NetworkTransport.StopBroadcastDiscovery ();
		} else {
			NetworkTransport.RemoveHost (socketId);
		}
		socketId = -1;
	}
}
