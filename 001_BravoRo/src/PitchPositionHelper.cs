using UnityEngine;

/// <summary>
/// Class that contains methods for getting (mostly grid) positions on the pitch.
/// </summary>
public static class PitchPositionHelper
{
    /// <summary>
    /// Gets the cell id the ball is in on the pitch.
    /// </summary>
    /// <param name="ballCell">The cell of the ball in a coordinate system.</param>
    /// <returns>The cell identifier.</returns>
    public static int GetBallCellId(Cell ballCell)
    {
        // There is no clamping here. A Cell not produced by GetBallCell can index outside BallGrid
        // and throw.
        return GameGlobals.Pitch.BallGrid[ballCell.X, ballCell.Y];
    }

    /// <summary>
    /// Gets the cell id the ball is in on the pitch.
    /// </summary>
    /// <param name="ballPosition">The world position of the ball on the pitch.</param>
    /// <returns>The cell identifier.</returns>
    public static int GetBallCellId(Vector3 ballPosition)
    {
        return GetBallCellId(GetBallCell(ballPosition));
    }

    /// <summary>
    /// Gets the cell in the ball grid the ball is in on the pitch.
    /// </summary>
    /// <param name="ballPosition">The world position of the ball on the pitch.</param>
    /// <returns>The cell coordinates.</returns>
    public static Cell GetBallCell(Vector3 ballPosition)
    {
        float cellWidth = GameGlobals.Pitch.Bounds.width / GameGlobals.Pitch.BallGrid.GetLength(0);
        float cellHeight = GameGlobals.Pitch.Bounds.height / GameGlobals.Pitch.BallGrid.GetLength(1);

        // The ball position can also be off pitch, as during out-of-play the physics don't move, but we still need the channel direction. So clamping that stuff.
        int cellX = Mathf.Clamp(Mathf.FloorToInt(ballPosition.x / cellWidth), 0, GameGlobals.Pitch.BallGrid.GetLength(0) - 1);
        // Y is flipped, so row 0 is the top of the pitch. For example, with height 60 and 6 rows,
        // y = 55 gives floor(5/10) = row 0.
        int cellY = Mathf.Clamp(Mathf.FloorToInt((GameGlobals.Pitch.Bounds.height - ballPosition.y) / cellHeight), 0, GameGlobals.Pitch.BallGrid.GetLength(1) - 1);

        return new Cell(cellX, cellY);
    }

    /// <summary>
    /// Gets the coordinates for a player in a certain cell on the grid.
    /// </summary>
    /// <param name="playerCell">The cell to get the world position for.</param>
    /// <param name="isOnLeftSide">Whether the player who will have this world position, is on the left side.</param>
    /// <returns>The coordinates of the position.</returns>
    public static Vector3 GetPlayerCellPosition(Cell playerCell, bool isOnLeftSide)
    {
        float cellWidth = GameGlobals.Pitch.Bounds.width / GameGlobals.Pitch.PlayerGrid.GetLength(0);
        float cellHeight = GameGlobals.Pitch.Bounds.height / GameGlobals.Pitch.PlayerGrid.GetLength(1);

        // Grid coordinates system is mirrored on the X axis!
        float x = (cellWidth * (GameGlobals.Pitch.PlayerGrid.GetLength(0) - 1 - playerCell.X)) + (cellWidth * 0.5f);
        // Y is not mirrored here, unlike in GetBallCell. Left-side players sit at 40% of the row
        // height and right-side players at 60%, so opposing players in the same cell do not
        // overlap.
        float y = (cellHeight * playerCell.Y) + (cellHeight * (isOnLeftSide ? 0.4f : 0.6f));

        return new Vector3(x, y);
    }

    /// <summary>
    /// Gets a random position at the pitch center point.
    /// </summary>
    /// <returns>Position near pitch center point.</returns>
    public static Vector2 GetRandomPitchCenterPosition()
    {
        // A normalized square sample is not uniform in direction, and a linear distance clusters
        // points near the centre. A zero vector normalizes to zero and returns the centre point
        // itself.
        var dir = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
        float dist = Random.Range(0f, GameGlobals.Pitch.CenterPointRadius);
        return GameGlobals.Pitch.CenterPoint + dir * dist;
    }

    /// <summary>
    /// Waiting point for a goalkeeper.
    /// </summary>
    /// <param name="targetGoal">Goal area in question.</param>
    /// <param name="goalKeeper">This goalkeeper is used to determine the position including margin.</param>
    public static Vector2 GetGKWaitingPoint(Goal targetGoal, Player goalKeeper)
    {
        if (targetGoal == GameGlobals.Pitch.LeftGoal)
        {
            // Both branches take PenaltyArea.xMin. Only the y offset of two keeper radii differs,
            // below the goal line centre for the left goal and above it otherwise.
            float x = targetGoal.PenaltyArea.xMin;
            float y = targetGoal.GoalLineCenterPoint.y - (goalKeeper.Physics.Radius * 2f);
            return new Vector2(x, y);
        }
        else
        {
            float x = targetGoal.PenaltyArea.xMin;
            float y = targetGoal.GoalLineCenterPoint.y + (goalKeeper.Physics.Radius * 2f);
            return new Vector2(x, y);
        }
    }
}
