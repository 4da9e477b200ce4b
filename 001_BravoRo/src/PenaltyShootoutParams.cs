/*
 * Set-piece parameters for a penalty: the team, plus the target goal, whose penalty spot becomes
 * the position.
 */
using Velverix.Utilities;
using UnityEngine;

public class PenaltyShootoutParams : TeamAndPositionParams
{
	public PenaltyShootoutParams(Team team, Goal targetGoal) : base(team, targetGoal.PenaltySpot)
	{
		TargetGoal = targetGoal;
	}

	public Goal TargetGoal { get; private set; }
}
