using System;
using UnityEngine;

/// <summary>
/// Goal dimensions of a pitch, in world units.
/// </summary>
[Serializable]
public class PitchInfo
{
	public float goalWidth = 7.32f;
	public float goalHeight = 2.44f;
	public float goalPostRadius = 0.1f;
	public float goalDepth = 2f;
}

/// <summary>
/// Pitch geometry in world units. The pitch lies between (0, 0) and (width, length): x runs across the
/// pitch from touchline to touchline, y along it from the left goal (y = 0) to the right goal. The
/// team on the left side defends the left goal. On Awake the pitch registers itself in GameGlobals
/// together with the world to screen conversion.
/// </summary>
public class Pitch : MonoBehaviour
{
	public float m_width = 65f;
	public float m_length = 100f;
	public float m_centerPointRadius = 9.15f;
	public float m_penaltyAreaWidth = 40.3f;
	public float m_penaltyAreaDepth = 16.5f;
	public float m_goalAreaWidth = 18.3f;
	public float m_goalAreaDepth = 5.5f;
	public float m_penaltySpotDistance = 11f;
	public PitchInfo m_info = new PitchInfo();

	/// <summary>
	/// Screen units per world unit, on x and y.
	/// </summary>
	public Vector2 m_toScreenFactor = new Vector2(16f, 16f);

	/// <summary>
	/// Ball zones (5 across, 7 along the pitch, as in the tactic files) and player cells (15 by 16).
	/// </summary>
	public int m_ballGridColumns = 5;
	public int m_ballGridRows = 7;
	public int m_playerGridColumns = 15;
	public int m_playerGridRows = 16;

	private Rect m_bounds;
	private Goal m_leftGoal;
	private Goal m_rightGoal;
	private int[,] m_ballGrid;
	private int[,] m_playerGrid;

	public Rect Bounds { get { return m_bounds; } }
	public Vector2 CenterPoint { get { return m_bounds.center; } }
	public float CenterPointRadius { get { return m_centerPointRadius; } }
	public PitchInfo Info { get { return m_info; } }
	public Goal LeftGoal { get { return m_leftGoal; } }
	public Goal RightGoal { get { return m_rightGoal; } }

	/// <summary>
	/// Ball zone ids, numbered row by row from the top row (the right goal's end), as PitchPositionHelper reads them.
	/// </summary>
	public int[,] BallGrid { get { return m_ballGrid; } }
	public int[,] PlayerGrid { get { return m_playerGrid; } }

	public Rect? LeftTeamHalf { get { return new Rect(m_bounds.xMin, m_bounds.yMin, m_bounds.width, m_bounds.height * 0.5f); } }
	public Rect? RightTeamHalf { get { return new Rect(m_bounds.xMin, m_bounds.center.y, m_bounds.width, m_bounds.height * 0.5f); } }

	/// <summary>
	/// The benches stand beside the left touchline, one on each half.
	/// </summary>
	public Vector3 HomeTeamBenchPosition { get { return new Vector3(m_bounds.xMin - 3f, m_bounds.center.y - 10f, 0f); } }
	public Vector3 AwayTeamBenchPosition { get { return new Vector3(m_bounds.xMin - 3f, m_bounds.center.y + 10f, 0f); } }

	private void Awake()
	{
		Build();
		GameGlobals.Pitch = this;
	}

	private void OnDestroy()
	{
		if (GameGlobals.Pitch == this)
		{
			GameGlobals.Pitch = null;
		}
	}

	private void Build()
	{
		m_bounds = new Rect(0f, 0f, m_width, m_length);

		m_leftGoal = new Goal(this, true);
		m_rightGoal = new Goal(this, false);

		m_ballGrid = CreateGrid(m_ballGridColumns, m_ballGridRows);
		m_playerGrid = CreateGrid(m_playerGridColumns, m_playerGridRows);

		// The pitch centre is the screen origin.
		GameGlobals.ToScreenXFactor = m_toScreenFactor.x;
		GameGlobals.ToScreenYFactor = m_toScreenFactor.y;
		GameGlobals.WorldOffset = CenterPoint;
		GameGlobals.ScreenOffset = new Vector2(CenterPoint.x * m_toScreenFactor.x, CenterPoint.y * m_toScreenFactor.y);
	}

	private static int[,] CreateGrid(int columns, int rows)
	{
		int[,] grid = new int[columns, rows];
		for (int y = 0; y < rows; ++y)
		{
			for (int x = 0; x < columns; ++x)
			{
				grid[x, y] = y * columns + x;
			}
		}
		return grid;
	}

	public bool IsPointLeftOfGoal(Vector2 point)
	{
		return point.x < CenterPoint.x;
	}

	/// <summary>
	/// Gets the corner on the given side (left = small x) at the end of the left or the right goal.
	/// </summary>
	public Vector2 GetCornerPosition(bool isLeftSide, bool atLeftGoal)
	{
		return new Vector2(isLeftSide ? m_bounds.xMin : m_bounds.xMax, atLeftGoal ? m_bounds.yMin : m_bounds.yMax);
	}

	/// <summary>
	/// Gets the front corner of the goal area on the given side, where a goal kick is taken.
	/// </summary>
	public Vector2 GetGoalAreaCornerPosition(bool isLeftSide, bool atLeftGoal)
	{
		Rect goalArea = (atLeftGoal ? m_leftGoal : m_rightGoal).GoalArea;
		return new Vector2(isLeftSide ? goalArea.xMin : goalArea.xMax, atLeftGoal ? goalArea.yMax : goalArea.yMin);
	}

	public Vector2 GetGoalLineCenter(bool leftGoal)
	{
		return (leftGoal ? m_leftGoal : m_rightGoal).GoalLineCenterPoint;
	}

	public Vector2 GetPenaltyShotPosition(bool leftGoal)
	{
		return (leftGoal ? m_leftGoal : m_rightGoal).PenaltySpot;
	}
}
