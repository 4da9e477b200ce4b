/// <summary>
/// Team-and-position sequence parameters that also carry the scoring player.
/// </summary>
public class GoalCelebrationParams : TeamAndPositionParams
{
	public GoalCelebrationParams(Team team, UnityEngine.Vector2 position, Player goalShooter) : base (team, position)
	{
		GoalShooter = goalShooter;
	}
	
	public Player GoalShooter { get; set; }
}
