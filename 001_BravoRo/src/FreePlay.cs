/*
 * A tutorial free-play step that tops the player team up to m_numPlayers field players, runs until
 * those players leave, and reports one-two and through-ball passes as training achievements.
 * Activate subscribes to possession events, may reset the ball, and starts a coroutine that walks
 * new players in at double time scale. Deactivate unsubscribes and hands every tracked player back
 * to the game manager. ReturnPlayers walks the tracked players off the left edge at 4x time, and
 * Run keeps returning true while any remain in m_players. m_achievementReporting allows at most
 * one report until the ball next gains a possessor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FreePlay : TutorialSequenceBase
{
	public int m_numPlayers = 3;

	List<Player> m_players = new List<Player>();

	/// <summary>
	/// Set once an achievement is registered in Run; cleared whenever the ball gains a possessor.
	/// </summary>
	bool m_achievementReporting = false;

    public override void Activate(bool wasReactivated, SequenceParams data)
    {
        base.Activate(wasReactivated, data);
		TimeHandler.SetTimeScale(1f);
        EasyTouch.instance.enable = true;

		Ball.Instance.AssignPlayerInPossession(null);
		Ball.EventBallPossessionChanged += OnBallPossessionChanged;
		TeamAI.OnPrePossessionChangedClear += OnPreTeamPossessionClear;

		// Coming straight from TutorialCompleted means players are already on the field, so the
		// ball is left where it is and those players are adopted below.
		bool wasPreviousCompleted = (LastDeactivatedSequence is TutorialCompleted);
		if (wasReactivated || !wasPreviousCompleted)
		{
			ResetBall();
			Ball.Instance.Height = 5f;
			PlayerController.Instance.ReleaseControls(false);
		}

		if (wasPreviousCompleted)
		{
			// Adopted players are tracked like spawned ones, so Deactivate and ReturnPlayers hand
			// them back too.
			m_players.AddRange(TutorialGameManager.Instance.PlayerTeam.FieldPlayers);
		}

		if (m_players.Count < m_numPlayers)
		{
			// Players walk in at 2x speed; OnBallPossessionChanged drops back to 1x as soon as
			// anyone takes the ball.
			TimeHandler.SetTimeScale(2f);
			StartCoroutine(SpawnPlayersRoutine(delegate
			{
				TutorialGameManager.Instance.CameraFollowTarget.SetStateToNormalView();
				TutorialGameManager.Instance.CameraFollowTarget.SetTarget(null);
			}));
		}
    }

    public override void Deactivate()
    {
        base.Deactivate();
		EasyTouch.instance.enable = true;

		Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
		TeamAI.OnPrePossessionChangedClear -= OnPreTeamPossessionClear;

		foreach (Player p in m_players)
		{
			TutorialGameManager.Instance.ReturnFieldPlayer(p);
		}

		PlayerController.Instance.ReleaseControls(false);

		m_players.Clear();
    }

    public override bool Setup()
    {
        return true;
    }

	public override void ResetBall()
    {
		// Puts the ball 10 units from the nearest field player, on the side toward the pitch
		// centre: a player at (30,0) with the centre at (0,0) gives dir (30,0) and a ball at
		// (20,0). With no player found, the base placement is used.
		Player player = TutorialGameManager.Instance.FindClosestFieldPlayer(Ball.Instance.Position, true);
		if (player == null)
		{
			base.ResetBall();
			return;
		}

		Vector2 dir = (player.Physics.Position - GameGlobals.Pitch.CenterPoint);
		Ball.Instance.SetPosition(player.Physics.Position - dir.normalized * 10f, true);
	}

    void OnBallPossessionChanged(Player player, Player previousPlayer)
	{
		// A scale above 1 comes from the spawn or return speed-up; any new possessor ends it.
		if (player != null && Time.timeScale > 1f)
		{
			TimeHandler.SetTimeScale(1f);
		}

		if (player != null)
		{
			m_achievementReporting = false;
		}
	}
		
	void OnPreTeamPossessionClear(Player player, Team team)
	{
	}

	IEnumerator SpawnPlayersRoutine(System.Action onDone)
	{
		int numDone = 0;
		// Counted from the team's current field players, so with m_numPlayers 3 and one on the
		// field, two are spawned. At zero or less the loop never runs and onDone is not called.
		int numPlayersToSpawn = m_numPlayers - TutorialGameManager.Instance.PlayerTeam.FieldPlayers.Count;

		for(int i = 0; i < numPlayersToSpawn; ++i)
		{
			Player player = TutorialGameManager.Instance.GetNewPlayer(true, true);
			m_players.Add(player);

            // A null start is passed; the target is 5 units inside the left edge on the centre
            // line. On arrival the runner's TutorialTeammateAI is switched on.
            TutorialGameManager.Instance.MovePlayerFromTo(player, null, new Vector2(GameGlobals.Pitch.Bounds.xMin + 5f, GameGlobals.Pitch.Bounds.center.y), delegate (Player runner)
			{
				runner.gameObject.GetComponent<TutorialTeammateAI>().enabled = true;

				numDone++;
				// Arrivals can finish in any order, so the shared counter, not the loop index,
				// decides when the last one is in.
				if (numDone >= numPlayersToSpawn)
				{
					onDone();
				}
			});

			// WaitForSeconds uses scaled time, so at 2x this 0.5–1 s gap takes 0.25–0.5 s of real
			// time.
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
		}
	}

	/// <summary>
	/// Input, player control and collisions stay off until the last player has left; the spawn
	/// coroutine is stopped so no new player joins midway.
	/// </summary>
	public void ReturnPlayers(Action onDone)
	{
		PlayerController.Instance.ReleaseControls(false);
		PlayerController.Instance.enabled = false;
		EasyTouch.instance.enable = false;
        CollisionChecker.Instance.enabled = false;

		StopAllCoroutines();

		TutorialGameManager.Instance.CameraFollowTarget.SetStateToArenaView(false, GameGlobals.Pitch.GetComponent<UIPitch>().CompleteBounds.center);

		TimeHandler.SetTimeScale(4f);
		PlayerController.Instance.ReleaseControls(false);

		Vector2 exitPoint = new Vector2(GameGlobals.Pitch.Bounds.xMin, GameGlobals.Pitch.Bounds.center.y);
		Vector2 destination = exitPoint - new Vector2(10f, 0);

		int numPlayers = TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers.Count;

		// The arrival callback removes runners from m_players, so the loop walks a copy.
		List<Player> copy = new List<Player>(m_players);

		foreach(Player p in copy)
		{
			p.Stop();
			p.enabled = false;
			p.gameObject.GetComponent<TutorialTeammateAI>().enabled = false;
			p.Physics.enabled = true;

			// Move to exit point, then destination, and return player from game
			TutorialGameManager.Instance.MovePlayerFromTo(
				p,
				p.Physics.Position,
				new[] { exitPoint, destination },
                delegate (Player runner)
				{
					EasyTouch.instance.enable = true;
					m_players.Remove(runner);
					TutorialGameManager.Instance.ReturnFieldPlayer(runner);
					TimeHandler.SetTimeScale(4f);
					// Only the last departure restores time scale, collisions, control and input
					// and calls onDone.
					if (m_players.Count == 0)
					{
						TimeHandler.SetTimeScale(1f);
                        CollisionChecker.Instance.enabled = true;
						PlayerController.Instance.enabled = true;
						EasyTouch.instance.enable = true;
						onDone();
					}
				}
				);
		}
	}

	public override bool Run()
	{
		if (!m_achievementReporting)
		{
			// Achievements only count while tutorial teammates are on the field.
			if (m_players.Count > 0)
			{
				Player player = Ball.Instance.LastPassingPlayer;
                if (player != null)
                {
                    // The one-two check runs first, so a pass matching both registers only the
                    // one-two.
                    if (player.Team.OneTwoPasser == player)
                    {
						AchievementHandler.RegisterTrainingOneTwo();

                        m_achievementReporting = true;
                    }
                    else if (player.Team.PassToPointActive == true)
                    {
                        AchievementHandler.RegisterTrainingThroughBall();
						
						m_achievementReporting = true;
                    }

                }
			}
		}

		return (m_players.Count > 0); // Only perform this sequence until the players exit
	}
}
