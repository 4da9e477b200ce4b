/*
 * Keeps the pause state of the two networked players in step. Local user pauses and device pauses
 * arrive through the Pause and ApplicationTunnel events and are sent to the peer as a single byte
 * over reliable delivery. A received byte pauses or resumes the local game without sending
 * anything back. A device resume first waits behind a popup until measured latency has stayed low
 * for a while, and only then resumes and tells the peer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using SmartLocalization;

public class MPDeviceState : MonoBehaviour, INetworkMessage
{
	private enum EPauseState
	{
		None = 0,
		UserPause,
		DevicePause
	}

	public short type { get { return ( short )MPGame.EPacketType.DeviceState ; } set { throw new UnityException ( "Can't alter message type!" ) ; } } 

	private EPauseState state ;
	/// <summary>
	/// Set from the user-pause event and cleared on device pauses; while true, SendState drops
	/// every outgoing state.
	/// </summary>
	private bool silent ;

	void Start()
	{
		Pause.OnPause += OnUserPause ;
		ApplicationTunnel.OnPause += OnDevicePause ;
	}

	void OnDestroy()
	{
		Pause.OnPause -= OnUserPause ;
		ApplicationTunnel.OnPause -= OnDevicePause ;
	}

	public bool Serialize ( NetworkWriter writer )
	{
		writer.Write ( ( byte )state ) ;
		return true ;
	}

	/// <summary>
	/// OnUserPause is unhooked before the peer's state is applied, so any OnPause raised while
	/// applying it is not handled as a local pause. It is hooked again only in the resume callback,
	/// so after a remote pause it stays off until a remote or device resume completes.
	/// </summary>
	public bool Deserialize ( NetworkReader reader )
	{
		Pause.OnPause -= OnUserPause ;
		EPauseState otherState = ( EPauseState )reader.ReadByte () ;
		if ( otherState == EPauseState.None ) 
		{
			Pause.ResumeGame ( false , () => { Pause.OnPause += OnUserPause ; } ) ;
		}
		else 
		{
			Pause.PauseGame ( false , otherState == EPauseState.DevicePause ) ;
		}
		return true ;
	}

	private void OnUserPause ( bool pause , bool silent )
	{
		if ( ! pause ) 
		{
			Debug.LogWarning ( "We should never get the unpause!" ) ;
			return ;
		}
		this.silent = silent ;
		Pause.OnPreResume += OnPreResume ;
		SendState ( EPauseState.UserPause ) ;
	}

	private void OnPreResume ()
	{
		SendState ( EPauseState.None ) ;
		Pause.OnPreResume -= OnPreResume ;
	}

	private void OnDevicePause ( bool pause )
	{
		// Returns early in two cases: a device pause while the device is already paused, or any
		// device event while the game is paused but not by the device. A device pause during a
		// user pause is therefore ignored.
		if ( ( pause && Pause.IsDevicePaused () ) || ( Pause.IsGamePaused () && ! Pause.IsDevicePaused () ) )
		{
			// Early out if we've already processed this state
			return ;
		}

		Pause.OnPause -= OnUserPause ;
		silent = false ;

		if ( pause )
		{
			Pause.PauseGame ( true , true ) ;
			SendState ( EPauseState.DevicePause ) ;
		}
		else
		{
			StartCoroutine ( DeviceResumeRoutine () ) ;
		}
	}

	private IEnumerator DeviceResumeRoutine ()
	{
		UIPopup.GetPopup ().Show ( 
			LanguageManager.Instance.GetTextValue ( "Ingame.Multiplayer.Pause.Header" ) , 
			LanguageManager.Instance.GetTextValue ( "Ingame.Multiplayer.Pause.DevicePause" ) , 
			UIPopup.EButtons.None ) ;

		MPGame.LatencyCheck latencyCheck = MPGame.GetLatencyCheck () ;
		// Setting latency to 10 s keeps any earlier low reading from counting toward the threshold
		// before a fresh reply arrives.
		latencyCheck.InvalidateLatency () ;

		float validLatencyTimer = 0.0f ;
		while ( true )
		{
			MPClient.Send ( latencyCheck , DeliveryIntent.UNRELIABLE ) ;
			yield return StartCoroutine ( Pause.WaitForRealTime ( 0.5f ) ) ;

			// Each 0.5 s real-time poll with latency at or under 0.5 s adds 0.1, and any slower
			// poll resets the timer. About ten consecutive good polls, roughly five seconds, are
			// needed before the loop breaks.
			validLatencyTimer = ( latencyCheck.latency <= 0.5f ) ? validLatencyTimer + 0.1f : 0.0f ;

			if ( validLatencyTimer >= 1.0f )
			{
				break ;
			}
		}

		UIPopup.GetPopup ().Hide () ;
		Pause.ResumeGame ( true , () => { Pause.OnPause += OnUserPause ; } ) ;
		SendState ( EPauseState.None ) ;
	}

	private void SendState ( EPauseState nextState )
	{
		// A silent user pause is never sent, and neither is the resume that follows it, because
		// the flag stays set until the next user or device pause.
		if ( silent ) 
		{
			return ;
		}
		state = nextState ;
		MPClient.Send ( this , DeliveryIntent.RELIABLE ) ;
	}
}
