/*
 * Detects ball and player contacts each frame and passes them to each player's CollisionBehaviour.
 * It is a singleton: Awake registers the instance and throws on a second one, and Release destroys
 * it. The home and away lists are filled when TeamManager raises its teams-loaded event, or by
 * polling TeamManager in Update until both lists exist. Once they exist, CheckCollisions runs
 * every frame. CheckOpponentsInVicinity reads the same lists to count opponents near a shooter.
 */
using UnityEngine;

public class CollisionChecker : MonoBehaviour
{
	/// <summary>
	/// Set either by OnTeamsLoaded or by the polling branch in Update once both lists are non-null.
	/// </summary>
	private bool initialized = false;
	System.Collections.Generic.List<CollisionBehaviour> m_homeTeam = null;
	System.Collections.Generic.List<CollisionBehaviour> m_awayTeam = null;

	/// <summary>
	/// Written only in OnTeamsLoaded. In multiplayer it picks which team's list is tested.
	/// </summary>
	private bool m_homeTeamIsPC;

	public static CollisionChecker Instance
	{
		get
		{
			// Throws instead of returning null; use HasInstance to test first.
			if( s_instance == null )
			{
				throw new UnityException( "CollisionChecker: Missing instance!" );
			}
			return s_instance;
		}
	}

	public static bool HasInstance
	{
		get
		{
			return ( s_instance != null );
		}
	}

	public static void Release()
	{
		if( s_instance != null )
		{
			DestroyImmediate( s_instance.gameObject );
			// Clearing the static lets a later Awake register a new instance without throwing.
			s_instance = null;
		}
	}

	static CollisionChecker s_instance = null;

	private void Awake()
	{
		if( s_instance != null )
		{
			throw new UnityException( "CollisionChecker: Only one instance allowed!" );
		}

		s_instance = this;
	}

	private void Start()
	{
		TeamManager.EventTeamsLoaded += OnTeamsLoaded;
	}

	private void OnTeamsLoaded( Team homeTeam, Team awayTeam )
	{
		System.Collections.Generic.List<Player> fieldHomeTeam = homeTeam.AllFieldPlayers;
		System.Collections.Generic.List<Player> fieldAwayTeam = awayTeam.AllFieldPlayers;
		System.Collections.Generic.List<Player> benchHomeTeam = homeTeam.BenchedPlayers;
		System.Collections.Generic.List<Player> benchAwayTeam = awayTeam.BenchedPlayers;

		// Capacity covers only the field players; bench players are appended later. Order is field
		// players first, then bench, for each side.
		m_homeTeam = new System.Collections.Generic.List<CollisionBehaviour>( fieldHomeTeam.Count );
		m_awayTeam = new System.Collections.Generic.List<CollisionBehaviour>( fieldAwayTeam.Count );

		foreach( Player player in fieldHomeTeam )
		{
			m_homeTeam.Add( player.GetComponent<CollisionBehaviour>() );
		}

		foreach( Player player in fieldAwayTeam )
		{
			m_awayTeam.Add( player.GetComponent<CollisionBehaviour>() );
		}

		foreach( Player player in benchHomeTeam )
		{
			m_homeTeam.Add( player.GetComponent<CollisionBehaviour>() );
		}

		foreach( Player player in benchAwayTeam )
		{
			m_awayTeam.Add( player.GetComponent<CollisionBehaviour>() );
		}

		initialized = true;
		
		m_homeTeamIsPC = homeTeam.IsPlayerControlled;
	}

	private void Update()
	{
		if( initialized )
		{
			if( GameMode.IsMultiplayer() )
			{
				// In multiplayer only the player-controlled team is tested against the ball, with
				// the other team as opponents. Otherwise both directions run each frame.
				if(m_homeTeamIsPC)
				{
					CheckCollisions( m_homeTeam, m_awayTeam );
				}
				else
				{
					CheckCollisions( m_awayTeam, m_homeTeam );
				}
			}
			else
			{
				CheckCollisions( m_homeTeam, m_awayTeam );
				CheckCollisions( m_awayTeam, m_homeTeam );
			}
		}
		else
		{
			Team homeTeam = TeamManager.Instance.HomeTeam;
			// Polling fallback: each list is built once, from field players only, as soon as its
			// team and players exist. The null check stops it being rebuilt.
			if( ( homeTeam != null ) && ( homeTeam.AllFieldPlayers != null ) && ( m_homeTeam == null ) )
			{
				System.Collections.Generic.List<Player> fieldHomeTeam = homeTeam.AllFieldPlayers;
				m_homeTeam = new System.Collections.Generic.List<CollisionBehaviour>( fieldHomeTeam.Count );
				foreach( Player player in fieldHomeTeam )
				{
					m_homeTeam.Add( player.GetComponent<CollisionBehaviour>() );
				}
			}

			Team awayTeam = TeamManager.Instance.AwayTeam;
			if( ( awayTeam != null ) && ( awayTeam.AllFieldPlayers != null ) && ( m_awayTeam == null ) )
			{
				System.Collections.Generic.List<Player> fieldAwayTeam = awayTeam.AllFieldPlayers;
				m_awayTeam = new System.Collections.Generic.List<CollisionBehaviour>( fieldAwayTeam.Count );
				foreach( Player player in fieldAwayTeam )
				{
					m_awayTeam.Add( player.GetComponent<CollisionBehaviour>() );
				}
			}

			if( ( m_homeTeam != null ) && ( m_awayTeam != null ) )
			{
				initialized = true;
			}
		}
	}

	private void CheckCollisions( System.Collections.Generic.List<CollisionBehaviour> players, System.Collections.Generic.List<CollisionBehaviour> opponents )
	{
		try {
			Ball ball = Ball.Instance;

			float maxCollisionDist = ( ball.Position - ball.PrevPosition ).magnitude + ball.Radius * 2.0f;

			Vector2 expectedCollisionPos = ball.PrevPosition + ( ball.Position - ball.PrevPosition ) * 0.5f + ball.GetCollisionOffset();

			foreach( CollisionBehaviour playerBehaviour in players )
			{
				// Missing or disabled behaviours are skipped so their players take part in no
				// contact.
				if( ( playerBehaviour == null ) || !playerBehaviour.enabled )
				{
					continue;
				}

				PlayerMovement playerMovement = playerBehaviour.Player.Physics;

				// Each player takes at most one branch per frame: sliding, then heading, then
				// normal contact.
				if( playerBehaviour.Sliding )
				{
					// A slide can hit the ball and any number of non-keeper opponents in the same
					// frame.
					if( MathHelper.IsColliding( playerMovement, ball, true ) )
					{
						playerBehaviour.SlideTackleCollisionBall();
					}

					foreach( CollisionBehaviour s in opponents )
					{
						if( s.Player.IsGoalKeeper )
						{
							continue;
						}

						if( MathHelper.IsColliding( playerMovement, s.Player.Physics, true ) )
						{
							playerBehaviour.SlideTackleCollisionPlayer( s.Player );
						}
					}
				}
				else if( playerBehaviour.Player.IsHeading )
				{
					// A header needs the ball at height 2.5 or less, near-contact within a 0.2
					// margin, and a won header roll. HeaderWinnerDone is called only after the
					// header is applied.
					if( ( ball.Height <= 2.5f ) && MathHelper.IsAlmostColliding( playerMovement, ball, 0.2f, true ) && ActionRoller.HasWonHeaderRoll( playerBehaviour.Player ) )
					{
						playerBehaviour.HeadingCollisionWithBall();

						ActionRoller.HeaderWinnerDone();
					}
				}
				else if( !playerMovement.NotInteractable )
				{
					// Normal contact order: touching the ball within the player's height, else
					// touching the ball carrier, else the bounce rectangle. The bounce rectangle
					// is tested only when the player is not the carrier.
					if( MathHelper.IsColliding( playerMovement, ball, false ) && playerMovement.IsWithinPlayerHeight( ball.Height ) )
					{
						playerBehaviour.CollisionWithBall();
					}
					else if( ( ball.PlayerInPossession != null ) && MathHelper.IsColliding( playerMovement, ball.PlayerInPossession.Physics, false ) )
					{
						playerBehaviour.CollisionWithPlayerInPossession( ball.PlayerInPossession );
					}
					else if( ( playerMovement.BounceRect != null ) && ( ball.PlayerInPossession != playerBehaviour.Player ) )
					{
						if( MathHelper.IsCollidingWithBounceRect( playerMovement, ball ) )
						{
							playerBehaviour.CollisionWithBounceRectangle();
						}
					}
				}
			}
		}
		catch (System.Exception e) {
			// The exception is logged and Update keeps running, but the remaining players in that
			// pass are not checked.
			Debug.LogException(e);
		}
	}

	public int CheckOpponentsInVicinity(Player shooter, float maxDistance, out Player threatningPlayer)
	{
		threatningPlayer = null;
		int count = 0;

		// Squared distances avoid square roots; maxDistance 3 compares against 9.
		float maxDistanceSqr = maxDistance*maxDistance;
		float closestThreatDistanceSqr = float.MaxValue;

		// A shooter on the left side is checked against the away list, otherwise against the home
		// list.
		foreach( CollisionBehaviour playerBehaviour in shooter.IsOnLeftSide ? m_awayTeam : m_homeTeam )
		{
			if( !playerBehaviour.enabled || playerBehaviour.Player.IsGoalKeeper )
			{
				continue;
			}

			PlayerMovement playerMovement = playerBehaviour.Player.Physics;

			Vector2 shootToOpponent = playerMovement.Position - shooter.Physics.Position;
			if( shootToOpponent.sqrMagnitude <= maxDistanceSqr )
			{
				count++;
			
				if (shootToOpponent.sqrMagnitude > closestThreatDistanceSqr)
					continue;

				//dirty, but let's reuse this vector
				float dot = Vector2.Dot(shooter.Physics.Velocity.normalized, shootToOpponent.normalized);
				// A dot product above 0.5 means the opponent lies within about 60 degrees of the
				// shooter's direction of motion. Each match overwrites the last, so the last one
				// in list order is returned. A standing shooter's normalized velocity is zero, so
				// the dot is 0 and no threat is set.
				if (dot > 0.5f)
				{
					threatningPlayer = playerBehaviour.Player;
				}
			}
		}

		// The count includes every enabled non-keeper in range, whatever its direction.
		return count;
	}

}
