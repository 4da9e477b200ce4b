using System;
using UnityEngine;

/// <summary>
/// A player's reactions to the contacts CollisionChecker finds: taking or deflecting the ball,
/// tackling the ball holder, slide tackles and headers.
/// </summary>
public class CollisionBehaviour : MonoBehaviour
{
	/// <summary>
	/// The ball bounced off a player (the player, whether he is a goalkeeper).
	/// </summary>
	public static event Action<Player, bool> OnBounceOffPlayer;

	private Player m_player;

	public Player Player
	{
		get
		{
			if (m_player == null)
			{
				m_player = GetComponent<Player>();
			}
			return m_player;
		}
	}

	public bool Sliding
	{
		get { return Player.IsSliding; }
	}

	/// <summary>
	/// The player touches the ball: a too fast ball bounces off him, otherwise he takes it.
	/// </summary>
	public void CollisionWithBall()
	{
		Ball ball = Ball.Instance;
		Player player = Player;

		// The holder's own touches are played by the player himself, and a team mate's ball is left alone.
		if (ball.PlayerInPossession == player || ball.PlayerInPossession != null && ball.PlayerInPossession.Team == player.Team)
		{
			return;
		}

		if (ball.IsVelocityTooHigh(player))
		{
			BounceBall(player);
			return;
		}

		ball.TrySnatchBall(player);
	}

	/// <summary>
	/// The player runs into the ball holder: an opponent tries to tackle him.
	/// </summary>
	public void CollisionWithPlayerInPossession(Player playerInPossession)
	{
		Player player = Player;
		if (playerInPossession == player || playerInPossession.Team == player.Team)
		{
			return;
		}

		player.Tackle(playerInPossession);
	}

	/// <summary>
	/// A loose ball hits the player's body.
	/// </summary>
	public void CollisionWithBounceRectangle()
	{
		if (Ball.Instance.IsLoose)
		{
			BounceBall(Player);
		}
	}

	public void HeadingCollisionWithBall()
	{
		Player.CollidingWithBallDuringHeading();
	}

	/// <summary>
	/// The sliding player reaches the ball first: the tackle is fair and knocks the ball away.
	/// </summary>
	public void SlideTackleCollisionBall()
	{
		Player player = Player;
		Ball ball = Ball.Instance;

		if (player.HasSlideTackledBall || ball.PlayerInPossession == player)
		{
			return;
		}

		player.HasSlideTackledBall = true;
		Vector2 velocity = player.Physics.Velocity;
		ball.SlideTackleShot(velocity.normalized, velocity.magnitude, player);
	}

	/// <summary>
	/// The sliding player takes down an opponent.
	/// </summary>
	public void SlideTackleCollisionPlayer(Player victim)
	{
		Player player = Player;
		// A victim already on the ground (or otherwise out of play) is not taken down again.
		if (victim.Team == player.Team || victim.Physics.NotInteractable)
		{
			return;
		}

		player.SlideTackle(victim);
	}

	/// <summary>
	/// The ball keeps part of its speed (bounceDampeningPlayer/GK). Off a keeper it may also go up
	/// (bounceGKBounceUpChance) and turns by a random angle between bounceGKAngleMin and Max to either side.
	/// </summary>
	private void BounceBall(Player player)
	{
		GameSettings.Settings settings = GameSettings.Current;
		Ball ball = Ball.Instance;

		if (player.IsGoalKeeper)
		{
			ball.BounceOffPlayer(player, settings.bounceDampeningGK, UnityEngine.Random.Range(0f, 1f) < settings.bounceGKBounceUpChance);
			float angle = UnityEngine.Random.Range((float)settings.bounceGKAngleMin, (float)settings.bounceGKAngleMax);
			ball.Velocity = ball.Velocity.Rotate(UnityEngine.Random.Range(0f, 1f) < 0.5f ? angle : -angle);
		}
		else
		{
			ball.BounceOffPlayer(player, settings.bounceDampeningPlayer);
		}

		if (OnBounceOffPlayer != null)
		{
			OnBounceOffPlayer(player, player.IsGoalKeeper);
		}
	}
}
