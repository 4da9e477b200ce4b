/*
 * Resolves the player's pending career match from an outcome code without playing it, showing a
 * popup if no match is pending or a cup outcome of 2 is asked for.
 */
using UnityEngine;
using Velverix.GamePlay;
using BravoRo.Competition;

public class CareerSimulator
{
    public static void SimulaterRound(int playerOutcome)
    {
        MatchUp mUp = CareerManager.GetPlayerMatch();
        if (mUp == null)
        {
            UIPopup.GetPopup().Show("SIMULATE", "NO PLAYER MATCH, CUP ENDED?", UIPopup.EButtons.Yes, null, null);
            return;
        }
        if (playerOutcome == 2)
        {
            CompetitionData compData = DatabaseManager.Instance.GetCompetition(mUp.competitionId);
            if(compData.competitionTypeId == CompetitionDefines.ECompetitionType.Cup)
            {
                UIPopup.GetPopup().Show("SIMULATE", "CAN'T DRAW IN CUP MATCH", UIPopup.EButtons.Yes, null, null);
                return;
            }
        }

        // SkipMatch first marks the round over, which NextRound needs before it can move on.
        CareerManager.SkipMatch(playerOutcome);
        CareerManager.NextRound();
    }

}
