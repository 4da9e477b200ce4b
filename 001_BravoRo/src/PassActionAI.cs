/*
 * Base action for set pieces that end in a pass. For a human side, taps and holds pick a receiving
 * teammate or a target point and raise m_inputReceived; WaitForAction polls that flag and calls
 * DoAction, which routes to the controlled or the AI pass. An AI side first waits m_aiWaitTime
 * seconds, and in multiplayer only the local human's input triggers the action. Input handlers are
 * subscribed in Setup and OnEnable and removed once a target is accepted, and in OnDisable and
 * OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PassActionAI : TemporaryPlayerAI
{
	protected bool m_inputReceived;
	protected Player m_intendedReceiver;
	protected float m_aiWaitTime = 1f;
    protected Vector2 m_passDirection = Vector2.zero;
	protected Vector2 m_passDestination = Vector2.zero;

	public PassActionAI()
	{        
	}

	public float WaitTime {
		get { return m_aiWaitTime; }
		set { m_aiWaitTime = value; }
	}

	public override void Setup( Player player, Vector2 targetPosition )
	{
		base.Setup( player, targetPosition );
		if( player.IsPCPlayer )
		{
			InputWrapper.EventTap += OnGotTap;
			InputWrapper.EventHold += OnGotLongTap;
		}
	}

	protected override void OnEnable()
	{
		if( m_player != null && m_player.IsPCPlayer )
		{
			InputWrapper.EventTap += OnGotTap;
			InputWrapper.EventHold += OnGotLongTap;
		}

		base.OnEnable();
	}

	protected override void OnDisable()
	{
		InputWrapper.EventTap -= OnGotTap;
		InputWrapper.EventHold -= OnGotLongTap;

		base.OnDisable();
	}

	protected virtual void OnGotTap( Gesture gesture )
	{
		if( Pause.IsGamePaused() == false )
		{
			Vector2? tappedPosition = null;
			bool targetInContact = false;
			Player player = PlayerController.Instance.GetPickedPlayer( gesture, out tappedPosition, out targetInContact );

			// A new tap cancels any delayed tap still pending from an earlier gesture.
			StopAllCoroutines();

			// A tap that yields no position is handled after 0.1 s as a tap on the passer, which
			// HandleTap turns into a pass to the nearest teammate. The 0.11 s real-time check and
			// the pause check drop it if the coroutine ran late or the game was paused meanwhile.
			if( tappedPosition == null )
			{
				float timeTapped = Time.realtimeSinceStartup;
				StartCoroutine( DelayRoutine( 0.1f, ()=>
				{
					if( Time.realtimeSinceStartup - timeTapped <= 0.11f && Pause.IsGamePaused() == false )
					{
						HandleTap( m_player.Physics.Position, m_player );
					}
				} ) );
			}
			else
			{
				HandleTap( tappedPosition, player );
			}
		}
	}

	protected virtual void HandleTap( Vector2? tappedPosition, Player player )
	{
		// Tapping the passer itself redirects the pass to the teammate nearest the tapped point,
		// excluding the passer.
		if( player == m_player )
		{
			player = m_player.Team.FindClosestPlayer( tappedPosition.Value, false, m_player, false );
		}

		// Taps on opponents or on empty space set no receiver but still refresh the input timer
		// below.
		if( player != null && player.Team == m_player.Team )
		{
			m_intendedReceiver = player;
			m_passDirection = ( m_intendedReceiver.Physics.Position - m_player.Physics.Position ).normalized;
			m_inputReceived = true;

			InputWrapper.EventTap -= OnGotTap;
			InputWrapper.EventHold -= OnGotLongTap;
		}
		
		if( PlayerController.HasInstance && PlayerController.Instance.InputTimer != null )
		{
			PlayerController.Instance.InputTimer.InputReceived( PlayerController.EInputType.Tap, Vector2.zero, 0f, 0f );
		}
	}

	protected virtual void OnGotLongTap( Gesture gesture )
	{
		Vector2? tappedPosition = null;
		bool targetInContact = false;
		Player player = PlayerController.Instance.GetPickedPlayer( gesture, out tappedPosition, out targetInContact );

		// A hold on a teammate sets a receiver. A hold on empty pitch passes to that point, unless
		// the passer is the teammate nearest it.
		if( player != null && player != m_player && player.Team == m_player.Team )
		{
			m_intendedReceiver = player;
			m_passDirection = ( m_intendedReceiver.Physics.Position - m_player.Physics.Position ).normalized;
			m_inputReceived = true;

			InputWrapper.EventTap -= OnGotTap;
			InputWrapper.EventHold -= OnGotLongTap;
		}
		else if( player == null && tappedPosition != null )
		{
            Player closestPlayerToPassPoint = m_player.Team.FindClosestPlayer( tappedPosition.Value, false, null, false );
            if( closestPlayerToPassPoint == m_player )
            {
                return;
            }

            m_passDestination = tappedPosition.Value;
			m_passDirection = ( m_passDestination - m_player.Physics.Position ).normalized;
			m_inputReceived = true;
			
			InputWrapper.EventTap -= OnGotTap;
			InputWrapper.EventHold -= OnGotLongTap;
		}
		
		if( PlayerController.HasInstance && PlayerController.Instance.InputTimer != null )
		{
			Debug.Log( "PassActionAI - Refresh InputTimer" );
			PlayerController.Instance.InputTimer.InputReceived( PlayerController.EInputType.Hold, Vector2.zero, 0f, 0f );
		}	
	}

	public override bool WaitForAction()
	{
		Ball ball = Ball.Instance;
		bool isMultiplayer = GameMode.IsMultiplayer();

		// On the human side, act only on fresh input, clearing the flag first so that one input
		// fires one pass.
		if( m_playerControlledTeam )
		{
			if( m_inputReceived )            
			{                
				m_inputReceived = false;                
				DoAction();            
			}        
		}        
		else if( isMultiplayer == false )        
		{            
			if( m_aiWaitTime > 0f )            
			{                
				m_aiWaitTime -= Time.deltaTime;            
			}            
			else            
			{                
				DoAction();            
			}        
		}        
		else        
		{            
			if( m_player.IsPCPlayer && m_inputReceived )            
			{                
				m_inputReceived = false;
				DoAction();            
			}            

			// In multiplayer, a side without m_playerControlledTeam always returns true, whereas
			// the other branches return true only while this player still has the ball.
			return true;        
		}        

		return ball.PlayerInPossession == m_player;    
	}

	protected virtual void DoAction()
	{
		if( m_playerControlledTeam )
		{
			DoControlledPlayerAction();
		}
		else
		{
			DoAIPlayerAction();
		}
	}

	protected virtual void DoControlledPlayerAction()
	{
		if ( m_intendedReceiver != null )
		{
			m_player.RequestPass( m_intendedReceiver );
		}
		else 
		{
			// With no receiver chosen, the pass goes to the point stored by a hold on empty pitch.
			m_player.RequestPassToPoint( m_passDestination, 0f );
		}

		m_player.ForcePass(); 
	}

	protected virtual void DoAIPlayerAction()
	{
		Team team = m_player.Team;
		Player intendedReceiver = null;

		// About 35% of the time a tactical pass is searched for; otherwise, or if none is found,
		// the nearest teammate receives.
		if( UnityEngine.Random.Range( 0f, 1f ) <= 0.35f )
		{
			team.FindPass( m_player, false, out intendedReceiver, false );
		}
		
		if( intendedReceiver == null )
		{
			intendedReceiver = team.FindClosestTeamMate( m_player );
		}

		m_player.RequestPass( intendedReceiver );
		m_player.ForcePass();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		InputWrapper.EventTap -= OnGotTap;
		InputWrapper.EventHold -= OnGotLongTap;
	}

	IEnumerator DelayRoutine( float time, Action onDone )
	{
		yield return new WaitForSeconds( time );
		onDone();
	}
}
