using UnityEngine;
using BravoRo.Competition;

/// <summary>
/// Works out the result of a match nobody plays, from the two teams' skill stars and the
/// simulator values of the game settings: each side rolls for goals, a much stronger side may win
/// outright, close sides may be held to a draw, and a level cup match is settled on penalties.
/// </summary>
public class GameSimulator
{
    private const int PenaltyKicks = 5;

    private GameStatistics m_homeStatistics;
    private GameStatistics m_awayStatistics;

    public GameStatistics HomeStatistics
    {
        get { return m_homeStatistics; }
    }

    public GameStatistics AwayStatistics
    {
        get { return m_awayStatistics; }
    }

    /// <summary>
    /// isPlayerMatch marks the player's team's statistics as player controlled.
    /// </summary>
    public void Simulate(GameSimulationData simulationData, CompetitionDefines.ECompetitionType competitionType, TeamData homeTeam, TeamData awayTeam, bool isPlayerMatch)
    {
        GameSettings.Settings settings = GameSettings.Current;

        m_homeStatistics = new GameStatistics(isPlayerMatch && homeTeam.IsPlayerTeam);
        m_awayStatistics = new GameStatistics(isPlayerMatch && awayTeam.IsPlayerTeam);

        int homeSkill = GetSkill(homeTeam);
        int awaySkill = GetSkill(awayTeam);
        int skillDiff = Mathf.Abs(homeSkill - awaySkill);

        int homeGoals = RollGoals(settings, homeSkill - awaySkill);
        int awayGoals = RollGoals(settings, awaySkill - homeSkill);

        if (skillDiff > 0 && skillDiff >= settings.simulatorInstantWinDiff && Random.value < settings.simulatorInstantWinPercentage)
        {
            // The stronger side takes the game
            if (homeSkill > awaySkill && homeGoals <= awayGoals)
            {
                homeGoals = awayGoals + 1;
            }
            else if (awaySkill > homeSkill && awayGoals <= homeGoals)
            {
                awayGoals = homeGoals + 1;
            }
        }
        else if (skillDiff <= settings.simulatorDrawRollSkillDiffMax && Random.value < settings.simulatorDrawRollPercentage)
        {
            homeGoals = awayGoals = Mathf.Min(homeGoals, awayGoals);
        }

        RegisterGoals(m_homeStatistics, homeGoals, false);
        RegisterGoals(m_awayStatistics, awayGoals, false);

        if (competitionType == CompetitionDefines.ECompetitionType.Cup && homeGoals == awayGoals)
        {
            SimulatePenaltyShootout();
        }
    }

    private static int GetSkill(TeamData team)
    {
        if (team is FullTeamData)
        {
            return team.skillStars;
        }

        // Teams from the career cache carry no skill column, so the full row is read.
        FullTeamData fullTeam = team.GetFullTeamData();
        return fullTeam != null ? fullTeam.skillStars : team.skillStars;
    }

    /// <summary>
    /// simulatorBaseRollValue chances, each a goal with a percentage between simulatorGoalChanceMin
    /// and simulatorGoalChanceMax, plus simulatorOffenseGoalBonus for each skill star above the
    /// opponent.
    /// </summary>
    private static int RollGoals(GameSettings.Settings settings, int skillAdvantage)
    {
        int chance = Random.Range(settings.simulatorGoalChanceMin, settings.simulatorGoalChanceMax + 1) + settings.simulatorOffenseGoalBonus * Mathf.Max(0, skillAdvantage);
        int goals = 0;
        for (int i = 0; i < settings.simulatorBaseRollValue; i++)
        {
            if (Random.Range(0, 100) < chance)
            {
                goals++;
            }
        }
        return goals;
    }

    private void SimulatePenaltyShootout()
    {
        int homePenalties = 0;
        int awayPenalties = 0;
        for (int i = 0; i < PenaltyKicks; i++)
        {
            homePenalties += Random.Range(0, 4) > 0 ? 1 : 0;
            awayPenalties += Random.Range(0, 4) > 0 ? 1 : 0;
        }
        // Sudden death
        while (homePenalties == awayPenalties)
        {
            homePenalties += Random.Range(0, 4) > 0 ? 1 : 0;
            awayPenalties += Random.Range(0, 4) > 0 ? 1 : 0;
        }

        RegisterGoals(m_homeStatistics, homePenalties, true);
        RegisterGoals(m_awayStatistics, awayPenalties, true);
    }

    public static void RegisterGoals(GameStatistics statistics, int goals, bool penalty)
    {
        for (int i = 0; i < goals; i++)
        {
            statistics.RegisterGoal(string.Empty, penalty ? 120 : Random.Range(1, 91), null, penalty);
        }
    }
}
