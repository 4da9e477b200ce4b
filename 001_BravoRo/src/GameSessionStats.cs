/*
 * Keeps per-team match statistics by listening to ball, goal, corner and foul events and passing
 * each one to that team's GameStatistics record. Start fills the dictionary for the home and away
 * teams, OnEnable and OnDisable attach and detach the handlers, and Update adds possession time
 * for the team that last gained the ball. GetGoalCount, GetTeamStats and UpdateCareerSummary index
 * the same dictionary, so they rely on Start having run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSessionStats : MonoBehaviour
{
    /// <summary>
    /// The penalty flag selects the shootout tally, which is kept apart from regular goals.
    /// </summary>
    public int GetGoalCount(Team team, bool penalty = false)
    {
        return penalty ? this.teamStatsMapping[team].PenaltyGoals : this.teamStatsMapping[team].Goals;
    }

    public GameStatistics GetTeamStats(Team team)
    {
        return this.teamStatsMapping[team];
    }

    private void Start()
    {
        TeamManager instance = TeamManager.Instance;
        // Records are keyed by the Team object, and each record is told whether its team is player
        // controlled.
        this.teamStatsMapping.Add(instance.HomeTeam, new GameStatistics(instance.HomeTeam.IsPlayerControlled));
        this.teamStatsMapping.Add(instance.AwayTeam, new GameStatistics(instance.AwayTeam.IsPlayerControlled));
    }

    private void OnEnable()
    {
        // Possession tracking is subscribed only inside this check, so without BallOut
        // teamInPossession stays null and Update never counts possession.
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventGoalMade += this.OnGoalMade;
            GameGlobals.BallOut.EventCornerKick += this.OnCornerKick;
            GameGlobals.BallOut.EventCloseCall += this.OnCloseCall;
            Ball.EventBallPossessionChanged += this.OnBallPossessionChanged;
        }
        Ball.EventBallShot += this.OnBallShoot;
        FoulCheck.EventFoulOccurred += this.OnFoulOccurred;
        Ball.EventGKBallInteraction += this.OnGoalKeeperInteraction;
    }

    private void OnDisable()
    {
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventGoalMade -= this.OnGoalMade;
            GameGlobals.BallOut.EventCornerKick -= this.OnCornerKick;
            GameGlobals.BallOut.EventCloseCall -= this.OnCloseCall;
            Ball.EventBallPossessionChanged -= this.OnBallPossessionChanged;
        }
        Ball.EventBallShot -= this.OnBallShoot;
        Ball.EventGKBallInteraction -= this.OnGoalKeeperInteraction;
        FoulCheck.EventFoulOccurred -= this.OnFoulOccurred;
    }

    private void Update()
    {
        if (this.teamInPossession != null)
        {
            // The running total grows only on frames where some team holds the ball; each frame's
            // delta and the total go to the holding team's record.
            this.totalPossessionTimer += Time.deltaTime;
            this.teamStatsMapping[this.teamInPossession].StepPossession(Time.deltaTime, this.totalPossessionTimer);
        }
    }

    private void OnGoalMade(Team team, Player player)
    {
        // Career records change only in career mode; an assist goes to the last passer only if
        // that player is not the scorer and is a PC player.
        if (CareerManager.InCareer && player.DynamicInfo.Records != null)
        {
            player.DynamicInfo.Records.IncrementGoalsScored();
            Player lastPassingPlayer = Ball.Instance.LastPassingPlayer;
            if (lastPassingPlayer != null && lastPassingPlayer != player && lastPassingPlayer.IsPCPlayer)
            {
                lastPassingPlayer.DynamicInfo.Records.IncrementAssists();
            }
        }
        GameStatistics gameStatistics = this.teamStatsMapping[team];
        // Shootout goals are stored with minute 90 and the penalty flag, while regular goals use
        // the current game minute.
        if (GameSession.State == EGameState.PenaltyShootout)
        {
            gameStatistics.RegisterGoal(player.PlayerName, 90, player, true);
            return;
        }
        gameStatistics.RegisterGoal(player.PlayerName, GameSession.GameTimeMinutes, player, false);
    }

    private void OnCloseCall(Player shooter, bool hitPost)
    {
        // Only a post hit counts as on target here; other close calls add nothing.
        if (shooter != null && hitPost)
        {
            this.teamStatsMapping[shooter.Team].RegisterOnTarget();
        }
    }

    /// <summary>
    /// Picks the team owning the goal with the largest m_realTime, for example home goals at 120
    /// and 300 against an away goal at 250 gives home; the strict comparison keeps the first team
    /// found on a tie, and no goals gives null.
    /// </summary>
    public Team GetLastTeamScoring()
    {
        Team result = null;
        float latestGoalTime = -1f;
        foreach (KeyValuePair<Team, GameStatistics> keyValuePair in this.teamStatsMapping)
        {
            foreach (GameStatisticGoalShooter gameStatisticGoalShooter in keyValuePair.Value.GoalShooters)
            {
                if (gameStatisticGoalShooter.m_realTime > latestGoalTime)
                {
                    result = keyValuePair.Key;
                    latestGoalTime = gameStatisticGoalShooter.m_realTime;
                }
            }
        }
        return result;
    }

    public void UpdateCareerSummary()
    {
        TeamManager instance = TeamManager.Instance;
        CareerManager.PlayerData.SummaryData.UpdateWithGamePlayed(this.GetTeamStats(instance.PlayerControlledTeam), this.GetTeamStats(instance.OpponentControlledTeam));
    }

    private void OnCornerKick(Team team, Vector2 position)
    {
        this.teamStatsMapping[team].RegisterCorner();
    }

    private void OnFoulOccurred(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 foulPosition)
    {
        GameStatistics gameStatistics = this.teamStatsMapping[penalizedPlayer.Team];
        gameStatistics.RegisterFoulConceded();
        // Every foul counts as conceded; a red card returns early, so it is never also counted as
        // a booking.
        if (cardType == FoulCheck.ECardType.RedCard)
        {
            gameStatistics.RegisterSendingOff();
            return;
        }
        if (cardType == FoulCheck.ECardType.YellowCard)
        {
            gameStatistics.RegisterBooking();
        }
    }

    private void OnBallShoot(Player player, Vector2 ballPosition, Vector2 direction, float force)
    {
        if (player == null)
        {
            Debug.LogError("No player!");
            return;
        }
        this.teamStatsMapping[player.Team].RegisterAttempt();
    }

    private void OnGoalKeeperInteraction(Player gkPlayer, Player shooter, bool bounced)
    {
        // Only a keeper stopping a shot from the other team can count as on target.
        if (shooter.Team != gkPlayer.Team)
        {
            float ballX = Ball.Instance.Position.x;
            float goalCenterX = GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint.x;
            float halfGoalWidth = GameGlobals.Pitch.Info.goalWidth * 0.5f;
            // The ball's x must lie within half the goal width of the left goal's centre line,
            // e.g. centre 0 and width 8 accepts x from -4 to 4.
            if (ballX >= goalCenterX - halfGoalWidth && ballX <= goalCenterX + halfGoalWidth)
            {
                this.teamStatsMapping[shooter.Team].RegisterOnTarget();
            }
        }
    }

    private void OnBallPossessionChanged(Player player, Player previousPlayer)
    {
        // A null player clears possession, which pauses both timers in Update.
        this.teamInPossession = ((player != null) ? player.Team : null);
    }

    private Dictionary<Team, GameStatistics> teamStatsMapping = new Dictionary<Team, GameStatistics>(2);

    private Team teamInPossession;
    private float totalPossessionTimer;
}
