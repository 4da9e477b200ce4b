using UnityEngine;

/// <summary>
/// The team a restart belongs to and where it is taken.
/// </summary>
public class TeamAndPositionParams : SequenceParams
{
    public TeamAndPositionParams(Team team, Vector2 position)
    {
        Team = team;
        Position = position;
    }

    public Team Team { get; private set; }
    public Vector2 Position { get; private set; }
}
