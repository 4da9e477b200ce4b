/*
 * Runs one two-player network match and is attached to the MPClient's game object. A state machine
 * moves from Idle through Initialize, where user info is exchanged, and WaitingForStart, where
 * teams are configured. It then goes to PreparingGame, where both sides trade match-ready and
 * network components are attached, to Running, where latency is probed, and finally to Ended when
 * the game session ends. Static methods reach a single instance assigned in CreateInternal.
 * Incoming packets are dispatched by type to the Deserialize of the component that owns that data.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Velverix.Utilities;

public class MPGame : MonoBehaviour
{
	public enum EState
	{
		Idle = 0,
		Initialize,
		WaitingForStart,
		PreparingGame,
		Running,
		Ended
	}

	/// <summary>
	/// Values start at 120 and count up, so inserting an entry shifts every later id. Both peers
	/// must use the same ordering.
	/// </summary>
	public enum EPacketType
	{
		Latency = 120,
		MatchReady,

		UserInfo,
		PlayerSync,
		GoalieSync,
		TeamSync,
		GameSync,
		BallSync,
		BallInfo,
		SubsSync,
		DeviceState,
		ActionRoll,
	}

	/// <summary>
	/// Carries no payload. Serialize only stamps the send time, and Deserialize on the reply turns
	/// the elapsed time into a one-way estimate in seconds. For example, a reply 80 ms after
	/// sending gives 80 × 0.001 × 0.5 = 0.04 s.
	/// </summary>
	public class LatencyCheck : INetworkMessage
	{
		public float latency { get ; private set ; }
		public bool hasSentCheck { get ; private set ; }

		/// <summary>
		/// DateTime.Now ticks, in 100 ns units, taken at the last Serialize.
		/// </summary>
		private long sentAt ;

		public LatencyCheck ()
		{
			hasSentCheck = false ;
			latency = 0.0f ;
		}

		public short type { get { return ( short )MPGame.EPacketType.Latency ; } set { throw new UnityException ( "Can't alter message type!" ) ; } } 

		public bool Serialize ( NetworkWriter writer ) 
		{
			// Sending again before a reply moves this reference point, so the next reply measures
			// only from the latest send.
			sentAt = System.DateTime.Now.Ticks ;
			hasSentCheck = true ;
			return true ;
		}

		public bool Deserialize ( NetworkReader reader ) 
		{
			latency = ( float )( new TimeSpan ( System.DateTime.Now.Ticks - sentAt ) ).TotalMilliseconds * 0.001f * 0.5f ;
			hasSentCheck = false ;
			return true ;
		}

		public float TimeSinceSend ()
		{
			return ( float )( new TimeSpan ( System.DateTime.Now.Ticks - sentAt ) ).TotalMilliseconds * 0.001f ;
		}

		/// <summary>
		/// 10 s is far above the 0.5 s threshold the device-resume loop requires.
		/// </summary>
		public void InvalidateLatency ()
		{
			latency = 10.0f ;
		}
	}

	/// <summary>
	/// Carries the match length in minutes. Only the non-host reads it on receipt.
	/// </summary>
	private class MatchReadyMessage : INetworkMessage
	{
		public short type { get { return ( short )MPGame.EPacketType.MatchReady ; } set { throw new UnityException ( "Can't alter message type!" ) ; } } 

		public float gameTime { get ; set ; } 

		public bool Serialize ( NetworkWriter writer ) 
		{
			writer.Write ( gameTime ) ;
			return true ;
		}

		public bool Deserialize ( NetworkReader reader ) 
		{
			gameTime = reader.ReadSingle () ;
			return true ;
		}
	}

	/// <summary>
	/// Assigned at the end of CreateInternal. Static accessors that call Validate throw while it is
	/// null, but Exists, GetLatencyCheck and GetLatency return defaults instead.
	/// </summary>
	private static MPGame instance = null ;

	public static System.Action < EState > OnStateChange ;

	private Velverix.Utilities.StateMachine < EState > stateMachine = new Velverix.Utilities.StateMachine < EState > () ;
	private MPClient client ;
	private LatencyCheck latencyCheck = new LatencyCheck () ;
	private MPGameManager gameManager ;
	private MPBall ball ;
	private MPDeviceState deviceState ;
	/// <summary>
	/// Seconds left before the next probe in Running, counted down with Time.deltaTime only while
	/// no probe is outstanding.
	/// </summary>
	private float latencySendWait ;
	private bool pausedDueToLatency ;
	private bool sentLocalUserMatchReady ;
	private bool remoteUserMatchReady ;
	private float gameTimeInMinutes ;

	public static bool Exists ()
	{
		return instance != null ;
	}

	private static void Validate ()
	{
		if ( instance == null )
		{
			throw new UnityException ( "No MPGame instance!" ) ;
		}
	}

	public MPUser localUser { get ; private set ; } 
	public MPUser remoteUser { get ; private set ; } 

	/// <summary>
	/// The lower peer id is the home team. With peers 3 and 7, peer 3 is home on both machines, so
	/// both sides agree without exchanging anything.
	/// </summary>
	public MPUser homeTeamUser { get { return ( localUser.peerId.Value < remoteUser.peerId.Value ) ? localUser : remoteUser ; } } 
	public MPUser awayTeamUser { get { return ( homeTeamUser == localUser ) ? remoteUser : localUser ; } } 

	void Awake ()
	{
		stateMachine.AddState ( EState.Idle , null , null , null ) ;
		stateMachine.AddState ( EState.Initialize , OnInitializeEnter , OnInitializeUpdate , null ) ;
		stateMachine.AddState ( EState.WaitingForStart , SetupTeams , null , SetupTeams ) ;
		stateMachine.AddState ( EState.PreparingGame , null , OnPreparingGameUpdate , null ) ;
		stateMachine.AddState ( EState.Running , null , OnRunningUpdate , null ) ;
		stateMachine.AddState ( EState.Ended , null , null , null ) ;

		stateMachine.TriggerState ( EState.Idle ) ;
		// Forwards transitions to the static event so listeners need no reference to the instance.
		stateMachine.OnStateChange += ( EState state ) => { if ( OnStateChange != null ) OnStateChange ( state ) ; } ;

		// Created here so that DeviceState packets have a target as soon as the game exists.
		deviceState = gameObject.AddComponent<MPDeviceState> () ;
    }

	void OnDestroy ()
	{
		MPClient.OnClientConnectEvent -= OnClientConnected ;
		MPClient.OnClientDisconnectEvent -= OnClientDisconnected ;
		MPClient.OnDataEvent -= OnClientData ;
		GameSession.OnGameEnded -= OnGameEnded ;
	}

	void Update ()
	{
		stateMachine.Update () ;
	}

	public static bool Create ( string displayName , FullTeamData teamData , int localPeerId , int remotePeerId )
	{
		MPClient client = MPClient.GetClient () ;
		MPGame game = client.gameObject.AddComponent<MPGame> () ;
		game.client = client ;
		// Whether the local side is host comes from the client's hosting status, and the remote
		// user gets the opposite flag in CreateInternal.
		return game.CreateInternal ( displayName , teamData , localPeerId , remotePeerId , client.IsHosting () ) ;
	}

	public static void SetGameTime ( float gameTimeInMinutes )
	{
		Validate () ;
		instance.gameTimeInMinutes = gameTimeInMinutes ;
	}

	private bool CreateInternal ( string displayName , FullTeamData teamData , int localPeerId , int remotePeerId , bool localPeerIsHosting )
	{
		localUser = new MPUser ( displayName , teamData.name , teamData , localPeerIsHosting ) ;
		localUser.SetPeerId ( localPeerId ) ;

		remoteUser = new MPUser ( !localPeerIsHosting ) ;
		remoteUser.SetPeerId ( remotePeerId ) ;

		stateMachine.TriggerState ( EState.Initialize ) ;
		instance = this ;
		return true ;
	}

	public static bool IsBothUsersReady ()
	{
		Validate () ;
		return ( instance.localUser.isReady && instance.remoteUser.isReady ) ;
	}

	/// <summary>
	/// Sends user info before marking the local user ready. The copy that arrives while the peer is
	/// in WaitingForStart is what sets the peer's remoteUser.isReady.
	/// </summary>
	public static void LocalUserIsReady ()
	{
		Validate () ;
		instance.SendLocalUserData () ;
		instance.localUser.isReady = true ;
	}

	public static void StartMatch ()
	{
		Validate () ;
		instance.stateMachine.TriggerState ( EState.PreparingGame ) ;
	}

	private void OnClientConnected ( bool isLocal , int peerId )
	{
		if ( isLocal )
		{
			localUser.SetPeerId ( peerId ) ;
		}
		else
		{
			remoteUser.SetPeerId ( peerId ) ;
		}
	}

	private void OnClientDisconnected ( bool isLocal , int peerId )
	{
		if ( ! isLocal )
		{
		}
	}

	private void OnClientData ( short type , NetworkReader reader )
	{
		HandleData ( type , reader ) ;
	}

	private void SendLocalUserData ()
	{
		MPClient.Send ( localUser , DeliveryIntent.RELIABLE ) ;
	}

	/// <summary>
	/// Returns null when no match exists rather than throwing.
	/// </summary>
	public static LatencyCheck GetLatencyCheck ()
	{
		if ( instance == null )
			return null ;
			
		Validate () ;
		return instance.latencyCheck ;
	}

	public static float GetLatency ()
	{
		if ( instance == null )
			return 0.0f ;
			
		Validate () ;
		return instance.latencyCheck.latency ;
	}

	/// <summary>
	/// Only the host sends first. The client replies from HandleData once the host's UserInfo
	/// arrives during Initialize.
	/// </summary>
	private void OnInitializeEnter ()
	{
		MPClient.OnClientDisconnectEvent += OnClientDisconnected ;
		MPClient.OnDataEvent += OnClientData ;
		GameSession.OnGameEnded += OnGameEnded ;

		if ( localUser.isHost )
		{
			SendLocalUserData () ;
		}
	}

	private void OnInitializeUpdate ()
	{
		// The remote team data becomes non-null once a UserInfo packet has been deserialized,
		// which ends Initialize.
		if ( remoteUser.teamInfo.teamData != null )
		{
			stateMachine.TriggerState ( EState.WaitingForStart ) ;
		}
	}

	private void SetupTeams ()
	{
		TeamManager manager = TeamManager.Instance ;
		// Home team data is passed first and away second, chosen from the local user's isHomeTeam
		// flag.
		manager.SetupMultiplayer (
			( localUser.isHomeTeam ) ? localUser.teamInfo.teamData : remoteUser.teamInfo.teamData , 
			( !localUser.isHomeTeam ) ? localUser.teamInfo.teamData : remoteUser.teamInfo.teamData , 
			localUser.isHomeTeam ) ;
	}

	/// <summary>
	/// Polled every frame until GameSession exists. MatchReady is sent once, and the rest waits for
	/// the peer's MatchReady, showing the waiting menu after more than 1 s in this state.
	/// </summary>
	private void OnPreparingGameUpdate ()
	{
		if ( GameSession.Exists () )
		{
			if ( ! sentLocalUserMatchReady )
			{
				MPClient.Send ( new MatchReadyMessage () { gameTime = gameTimeInMinutes } , DeliveryIntent.RELIABLE ) ;
				sentLocalUserMatchReady = true ;
			}

			if ( ! remoteUserMatchReady )
			{
				if ( stateMachine.TimeInState > 1.0f )
				{
					IngameMenuMaster.ShowMPWaitingMenu ( true ) ;
				}
				return ;
			}

			TeamManager teamManager = TeamManager.Instance ;

			Team localTeam = ( localUser.isHomeTeam ) ? teamManager.HomeTeam : teamManager.AwayTeam ;

			teamManager.PrepareForGame () ;

			gameManager = GameMode.StartGame () as MPGameManager ;
			gameManager.isHost = localUser.isHost ;
			// The second argument is 90 divided by the match length. For example, a 10-minute
			// match passes 9.0. The non-host uses the length received in MatchReady, and the host
			// uses the value from SetGameTime.
			GameSession.StartGame ( true , 90.0f / gameTimeInMinutes ) ;

			localUser.SetupForMatch ( localTeam ) ;
			remoteUser.SetupForMatch ( teamManager.GetOpposingTeam ( localTeam ) ) ;

			ball = Ball.Instance.gameObject.AddComponent<MPBall> () ;
			ball.Setup ( localTeam , Ball.Instance , localUser.isHost ) ;

			Ball.Instance.gameObject.AddComponent<MPBallInfo> ().Setup ( localUser.isHost ) ;

			ActionRoller.SetupForNetwork ( localUser.isHost ) ;

			if ( ! localUser.isHost )
			{
				// On the non-host, waits for BallOut and FoulCheck to exist, then turns off the
				// internal goal trigger and foul checks.
				StartCoroutine ( FinalizeSetupRoutine () ) ;
			}

			IngameMenuMaster.ShowMPWaitingMenu ( false ) ;

			stateMachine.TriggerState ( EState.Running ) ;
		}
	}

	private IEnumerator FinalizeSetupRoutine ()
	{
		while ( GameGlobals.BallOut == null || GameGlobals.FoulCheck == null )
		{
			yield return new WaitForEndOfFrame () ;
		}

		GameGlobals.BallOut.DisableInternalGoalTrigger = true ;
		GameGlobals.FoulCheck.DisableChecks = true ;
	}

	private void OnRunningUpdate ()
	{
		if ( ! latencyCheck.hasSentCheck )
		{
			// A new probe goes out only after the previous reply has arrived and the 0.05 s wait
			// has elapsed. The += keeps any overshoot, so a wait of -0.01 becomes 0.04.
			if ( latencySendWait <= 0.0f )
			{
				MPClient.Send ( latencyCheck , DeliveryIntent.UNRELIABLE ) ;
				latencySendWait += 0.05f ;
			}
			else
			{
				latencySendWait -= Time.deltaTime ;
			}
		}
	}

	private void OnGameEnded ()
	{
		MPClient.OnClientDisconnectEvent -= OnClientDisconnected ;
		MPClient.OnDataEvent -= OnClientData ;

		// Handlers are removed before the client is disconnected and released, so no further
		// packets reach HandleData.
		client.Disconnect () ;
		client.Release () ;

		stateMachine.TriggerState ( EState.Ended ) ;
	}

	private void HandleData ( short type , NetworkReader reader )
	{
		if ( reader == null ) 
		{
			Debug.LogError ( "reader NULL" ) ;
			return ;
		}

		// Types without a case here, such as PlayerSync, are ignored silently.
		switch ( ( EPacketType )type )
		{
			case EPacketType.Latency:
			{
				if ( latencyCheck != null )
				{
					latencyCheck.Deserialize ( reader ) ;
				}
				else
				{
					Debug.LogError ( "latencyCheck NULL" ) ;
				}
			}
			break ;

			case EPacketType.MatchReady:
			{
				Debug.LogWarning ( "GOT MATCH READY!" ) ;
				if ( ! localUser.isHost )
				{
					// The host ignores the payload and keeps its own match length.
					gameTimeInMinutes = reader.ReadSingle () ;
				}
				remoteUserMatchReady = true ;
			}
			break ;

			case EPacketType.UserInfo:
			{
				if ( remoteUser != null )
				{
					remoteUser.Deserialize ( reader ) ;
				}
				else
				{
					Debug.LogError ( "remoteUser NULL" ) ;
				}

				if ( localUser == null )
				{
					Debug.LogError ( "localUser NULL" ) ;
				}
				else if ( stateMachine == null || ! stateMachine.HasCurrentState )
				{
					Debug.LogError ( "stateMachine NULL" ) ;
					Debug.LogError ( "STATEMACHHINE: " + stateMachine.HasCurrentState ) ;
				}
				else
				{
					// On the Client side we don't really know which team we are.
					// The Host will have sent the teams in the right order and from the Client perspective
					// the user will be at the opposite end.
					if ( ! localUser.isHost && stateMachine.CurrentStateType == EState.Initialize )
					{
						// The client takes the opposite of the host's home flag and then replies
						// with its own user info. That reply is what moves the host out of
						// Initialize.
						localUser.isHomeTeam = ! remoteUser.isHomeTeam ;

						SendLocalUserData () ;
					}

					// When the game is in WaitingForStart the remoteuser must have
					// been given his team already so we can flip the bit.
					if ( stateMachine.CurrentStateType == EState.WaitingForStart )
					{
						// UserInfo copies that arrive during the Initialize handshake do not mark
						// the remote user ready. Only the one sent after entering WaitingForStart
						// does.
						remoteUser.isReady = true ;
					}
				}
			}
			break ;

			case EPacketType.TeamSync:
			{
				if ( remoteUser == null )
				{
					Debug.LogError ( "remoteUser NULL" ) ;
				}
				else if ( remoteUser.team == null )
				{
					Debug.LogError ( "remoteUser team NULL" ) ;
				}
				else if ( localUser == null )
				{
					Debug.LogError ( "localUser NULL" ) ;
				}
				else if ( localUser.team == null )
				{
					Debug.LogError ( "localUser team NULL" ) ;
				}
				else
				{
					// A leading boolean selects the target: true deserializes into the remote
					// user's team, and false into the local user's team.
					bool isRemoteTeam = reader.ReadBoolean () ;
					if ( isRemoteTeam )
					{
						remoteUser.team.Deserialize ( reader ) ;
					}
					else
					{
						localUser.team.Deserialize ( reader ) ;
					}
				}
			}
			break ;

			case EPacketType.SubsSync:
			{
				if ( remoteUser == null )
				{
					Debug.LogError ( "remoteUser NULL" ) ;
				}
				else if ( remoteUser.team == null )
				{
					Debug.LogError ( "remoteUser team NULL" ) ;
				}
				else if ( remoteUser.team.subsitution == null )
				{
					Debug.LogError ( "remoteUser team subs NULL" ) ;
				}
				else
				{
					remoteUser.team.subsitution.Deserialize ( reader ) ;
				}
			}
			break ;

			case EPacketType.GoalieSync:
			{
				if ( remoteUser == null ) 
				{
					Debug.LogError ( "remoteUser NULL" ) ;
				}
				else if ( remoteUser.team == null )
				{
					Debug.LogError ( "remoteUser team NULL" ) ;
				}
				else if ( remoteUser.team.goalKeeper == null )
				{
					Debug.LogError ( "remoteUser team goalKeeper NULL" ) ;
				}
				else
				{
					remoteUser.team.goalKeeper.Deserialize ( reader ) ;
				}
			}
			break ;

			case EPacketType.BallSync:
			{
				if ( ball == null )
				{
					Debug.LogError ( "ball NULL" ) ;
				}
				else
				{
					ball.Deserialize ( reader ) ;
				}
			}
			break ;

			case EPacketType.BallInfo:
			{
				if ( ball == null )
				{
					Debug.LogError ( "ball NULL" ) ;
				}
				else
				{
					ball.GetComponent<MPBallInfo> ().Deserialize ( reader ) ;
				}
			}
			break ;

			case EPacketType.GameSync:
			{
				if ( gameManager == null )
				{
					Debug.LogError ( "gameManager NULL" ) ;
				}
				else
				{
					gameManager.Deserialize ( reader ) ;
				}
			}
			break ;

			case EPacketType.DeviceState:
			{
				if ( deviceState == null )
				{
					Debug.LogError ( "deviceState NULL" ) ;
				}
				else
				{
					deviceState.Deserialize ( reader ) ;
				}
			}
			break ;

			case EPacketType.ActionRoll:
			{
				ActionRoller.DeserializeData ( reader ) ;
			}
			break ;
		}
	}
}
