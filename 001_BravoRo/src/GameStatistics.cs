/*
 * Records one team's match statistics: goals with their shooters, possession, attempts, shots on
 * target, corners, fouls and cards. Possession is accumulated from stepped seconds or set
 * directly. Attempts and on-target shots are each limited to one per second, and recording an
 * on-target shot can add an attempt.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One goal entry, holding the shooter's name, the match minute and the real time at which it was
/// recorded.
/// </summary>
public struct GameStatisticGoalShooter
{
	public string m_name;
	public int m_goalTime;
	public float m_realTime;
	public Player m_player;

	public GameStatisticGoalShooter(string name, int goalTime, Player player = null)
	{
		m_name = name;
		m_goalTime = goalTime;
		m_realTime = Time.realtimeSinceStartup;
		m_player = player;
	}
}

public class GameStatistics
{
	private List<GameStatisticGoalShooter> m_goalShooters = new List<GameStatisticGoalShooter>();

	private bool m_isPlayerControlled = false;
	private int m_goals = 0;
	private int m_penaltyGoals = 0;
	private float m_possessionTime = 0;
	private int m_possession = 0;
	private int m_attempts = 0;
	private int m_onTarget = 0;
	private int m_corners = 0;
	private int m_foulsConceded = 0;
	private int m_bookings = 0;
	private int m_sendingsOff = 0;

	/// <summary>
	/// Time.timeSinceLevelLoad values of the last counted attempt and the last counted on-target
	/// shot. Both start at 0, so calls made during the first second after a level load are ignored.
	/// </summary>
	private float m_timeAttemptRegistered = 0f;
	private float m_timeOnTargetRegistered = 0f;

	public GameStatistics(bool isPlayer)
	{
		m_isPlayerControlled = isPlayer;
	}

	public int Goals
	{
		get { return m_goals; }
	}

	public int PenaltyGoals
	{
		get { return m_penaltyGoals; }
	}

	public int Possession
	{
		get { return m_possession; }
		set { m_possession = value; }
	}

	public int Attempts
	{
		get { return m_attempts; }
	}

	public int OnTarget
	{
		get { return m_onTarget; }
	}

	public int Corners
	{
		get { return m_corners; }
	}

	public int FoulsConceded
	{
		get { return m_foulsConceded; }
	}

	public int Bookings
	{
		get { return m_bookings; }
	}

	public int SendingsOff
	{
		get { return m_sendingsOff; }
	}

	public List<GameStatisticGoalShooter> GoalShooters
	{
		get { return m_goalShooters; }
	}

	public void StepPossession(float seconds, float totalSeconds)
	{
		m_possessionTime += seconds;
		// Percentage of the total time, so 30 seconds out of 60 gives 50.
		m_possession = Mathf.RoundToInt((m_possessionTime / totalSeconds) * 100.0f);
	}

	public void FinalizePossession(int percentage)
	{
		m_possession = percentage;
	}

	public void RegisterGoal(string goalShooter, int goalTime, Player player = null, bool penalty = false)
	{
		m_goalShooters.Add(new GameStatisticGoalShooter(goalShooter, goalTime, player));

		if (penalty)
			++m_penaltyGoals;
		else
			++m_goals;

		// Every goal, including a penalty goal, also counts as a shot on target, subject to the
		// one-second limit.
		RegisterOnTarget();
	}

	public void RegisterAttempt()
	{
		// A call within one second of the last counted attempt is dropped.
		if (m_timeAttemptRegistered + 1.0f >= Time.timeSinceLevelLoad)
			return;

		m_timeAttemptRegistered = Time.timeSinceLevelLoad;
		++m_attempts; // "Hard" attempt
	}

	public void RegisterOnTarget()
	{
		if (m_timeOnTargetRegistered + 1.0f >= Time.timeSinceLevelLoad)
			return;

		++m_onTarget;
		m_timeOnTargetRegistered = Time.timeSinceLevelLoad;

		// Keeps attempts at least equal to shots on target, although this extra attempt is also
		// subject to the one-second limit.
		if (m_onTarget > m_attempts)
			RegisterAttempt();

		if (m_isPlayerControlled)
			AchievementHandler.RegisterAttemptOnTarget(m_onTarget);
	}

	public void RegisterCorner()
	{
		++m_corners;
	}

	public void RegisterFoulConceded()
	{
		++m_foulsConceded;
	}

	public void RegisterBooking()
	{
		++m_bookings;
	}

	public void RegisterSendingOff()
	{
		++m_sendingsOff;
	}

	/// <summary>
	/// Resets the counters and the shooter list, but keeps the accumulated possession time and both
	/// timestamps.
	/// </summary>
	public void Clear()
	{
		m_goals = 0;
		m_penaltyGoals = 0;
		m_possession = 0;
		m_attempts = 0;
		m_onTarget = 0;
		m_corners = 0;
		m_foulsConceded = 0;
		m_bookings = 0;
		m_sendingsOff = 0;

		m_goalShooters.Clear();
	}
}
