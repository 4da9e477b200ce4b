using System;
using System.Collections.Generic;
using SimpleSQL;

/// <summary>
/// Keeps the record of multiplayer matches in the multiplayer database: the opponents met
/// (OpponentLocal), each match against one (MatchupLocal) and both teams' results in it
/// (MatchupTeamResult). A match is written once, when it ends.
/// </summary>
public static class MultiplayerMatchHandler
{
    private static OpponentBase s_opponent = null;
    private static MatchupLocal s_matchup = null;

    /// <summary>
    /// The stored opponent with this identifier, its display name refreshed; when none is stored, a
    /// new one if createIfMissing (stored when a match against it ends), else null. Only opponents
    /// on the local network exist, so isLocal false finds none.
    /// </summary>
    public static OpponentBase FindOpponent(bool isLocal, string identifier, bool createIfMissing, OpponentBase.EIdentifierType identifierType, string displayName)
    {
        if (!isLocal)
        {
            return null;
        }

        List<OpponentLocal> opponents = DatabaseManager.MultiplayerDB.Query<OpponentLocal>("SELECT * FROM OpponentLocal WHERE identifier = ? AND identifierType = ?", identifier, (int)identifierType);
        if (opponents.Count > 0)
        {
            opponents[0].displayName = displayName;
            return opponents[0];
        }

        if (!createIfMissing)
        {
            return null;
        }

        return new OpponentLocal()
        {
            identifier = identifier,
            identifierType = identifierType,
            displayName = displayName
        };
    }

    public static void SetOpponent(OpponentBase opponent)
    {
        s_opponent = opponent;
    }

    public static void StartNewMatch()
    {
        s_matchup = new MatchupLocal()
        {
            startTime = DateTime.Now.Ticks
        };
    }

    /// <summary>
    /// Marks the running match as cut short by a lost connection; EndMatch still writes it. The
    /// first lost connection tells who left (closing this side's connection afterwards reports a
    /// local one too).
    /// </summary>
    public static void EndMatchPrematurely(bool localDisconnect)
    {
        if (s_matchup == null || s_matchup.endedPrematurely)
        {
            return;
        }

        s_matchup.endedPrematurely = true;
        s_matchup.localDisconnect = localDisconnect;
    }

    public static void EndMatch(GameSessionStats stats, Team playerTeam, Team opponentTeam)
    {
        if (s_matchup == null || s_opponent == null)
        {
            throw new InvalidOperationException("No multiplayer match started!");
        }

        OpponentLocal opponent = (OpponentLocal)s_opponent;
        SimpleSQLManager database = DatabaseManager.MultiplayerDB;
        database.BeginTransaction();

        if (opponent.id == 0)
        {
            database.Insert(opponent);
        }
        else
        {
            database.UpdateTable(opponent);
        }

        s_matchup.opponentId = opponent.id;
        database.Insert(s_matchup);

        database.Insert(new MatchupTeamResult()
        {
            matchupId = s_matchup.id,
            teamId = playerTeam.Info.id,
            isOpponent = false,
            goals = stats.GetGoalCount(playerTeam)
        });
        database.Insert(new MatchupTeamResult()
        {
            matchupId = s_matchup.id,
            teamId = opponentTeam.Info.id,
            isOpponent = true,
            goals = stats.GetGoalCount(opponentTeam)
        });

        database.Commit();
        s_matchup = null;
    }
}
