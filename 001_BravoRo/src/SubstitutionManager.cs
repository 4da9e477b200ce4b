using System;
using UnityEngine;

/// <summary>
/// The substitution flow of the player's team: the user requests it (top menu), at the next
/// stoppage the substitution sequence starts it, the substitution screen registers one field and
/// one benched player per swap, the sequence walks them and calls DoSubstitution, and closing the
/// screen ends it.
/// </summary>
public static class SubstitutionManager
{
    public const int MaxSubstitutions = 3;

    public static event Action EventSubstitutionRequested;
    public static event Action<Team> EventSubstitutionStart;
    public static event Action<Player> EventSubstitutionSwapBegin;
    public static event Action<Team, Player, Player> EventSubstitutionSwapEnd;
    public static event Action<Team> EventSubstitutionDone;

    private static bool s_isRequested = false;
    private static bool s_isStarted = false;
    private static Team s_team = null;
    private static Player s_fieldPlayer = null;
    private static Player s_benchedPlayer = null;
    private static int s_homeSubstitutions = 0;
    private static int s_awaySubstitutions = 0;

    public static bool IsSubstitutionRequested
    {
        get { return s_isRequested; }
    }

    public static bool IsSubstitutionStarted
    {
        get { return s_isStarted; }
    }

    public static void RequestSubstitution()
    {
        s_isRequested = true;

        if (EventSubstitutionRequested != null)
        {
            EventSubstitutionRequested();
        }
    }

    /// <summary>
    /// The substitution sequence is run for the player's team from where the ball is.
    /// </summary>
    public static TeamAndPositionParams GenerateSubstitutionParams()
    {
        return new TeamAndPositionParams(TeamManager.Instance.PlayerControlledTeam, Ball.Instance.Position);
    }

    public static void StartSubstitution(bool opponentTeam)
    {
        s_team = opponentTeam ? TeamManager.Instance.OpponentControlledTeam : TeamManager.Instance.PlayerControlledTeam;
        s_isStarted = true;
        s_fieldPlayer = null;
        s_benchedPlayer = null;

        if (EventSubstitutionStart != null)
        {
            EventSubstitutionStart(s_team);
        }
    }

    public static void RegisterFieldPlayer(Player player)
    {
        s_fieldPlayer = player;
    }

    public static void RegisterBenchedPlayer(Player player)
    {
        s_benchedPlayer = player;
    }

    /// <summary>
    /// With both players registered and a substitution left, the swap begins: the field player
    /// starts to run off. A player sent off (banned, as in the squad menu) is not replaced.
    /// </summary>
    public static bool CheckForSubstitutionReady()
    {
        if (!s_isStarted || s_fieldPlayer == null || s_benchedPlayer == null || s_fieldPlayer.DynamicInfo.IsBanned || !TeamHasSubstitutionLeft(s_team == TeamManager.Instance.HomeTeam))
        {
            return false;
        }

        if (EventSubstitutionSwapBegin != null)
        {
            EventSubstitutionSwapBegin(s_fieldPlayer);
        }

        return true;
    }

    /// <summary>
    /// The field player has left the pitch; the registered benched player takes his place and is
    /// returned.
    /// </summary>
    public static Player DoSubstitution(Player fieldPlayer)
    {
        if (fieldPlayer != s_fieldPlayer || s_benchedPlayer == null)
        {
            return null;
        }

        Team team = fieldPlayer.Team;
        Player benchedPlayer = s_benchedPlayer;

        team.SubstitutePlayer(fieldPlayer, benchedPlayer);

        if (team == TeamManager.Instance.HomeTeam)
        {
            s_homeSubstitutions++;
        }
        else
        {
            s_awaySubstitutions++;
        }

        s_fieldPlayer = null;
        s_benchedPlayer = null;

        if (EventSubstitutionSwapEnd != null)
        {
            EventSubstitutionSwapEnd(team, fieldPlayer, benchedPlayer);
        }

        return benchedPlayer;
    }

    /// <summary>
    /// The substitution screen was closed; silent ends it without telling the listeners.
    /// </summary>
    public static void SubstitutionDone(bool silent)
    {
        Team team = s_team;

        s_isRequested = false;
        s_isStarted = false;
        s_fieldPlayer = null;
        s_benchedPlayer = null;

        if (!silent && EventSubstitutionDone != null)
        {
            EventSubstitutionDone(team);
        }
    }

    public static bool TeamHasSubstitutionLeft(bool homeTeam)
    {
        return (homeTeam ? s_homeSubstitutions : s_awaySubstitutions) < MaxSubstitutions;
    }

    public static void ResetSubstitutionManager()
    {
        s_isRequested = false;
        s_isStarted = false;
        s_team = null;
        s_fieldPlayer = null;
        s_benchedPlayer = null;
        s_homeSubstitutions = 0;
        s_awaySubstitutions = 0;
    }
}
