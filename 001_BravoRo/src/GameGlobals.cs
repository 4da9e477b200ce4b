/*
 * Static holder for shared match objects and screen/world conversion values, assigned from
 * outside. It also holds fixed constants: keeper action time, skill cap, league points, and a
 * time-scale reset.
 */
using UnityEngine;

public class GameGlobals
{
	public static Pitch Pitch
	{
		get; set;
	}

	public static BallOut BallOut
	{
		get; set;
	}

	public static FoulCheck FoulCheck
	{
		get; set;
	}

	public static OffsideCheck OffsideCheck
	{
		get; set;
	}

	public static float ToScreenXFactor
	{
		get; set;
	}

	public static float ToScreenYFactor
	{
		get; set;
	}

	public static Vector2 ScreenOffset
	{
		get; set;
	}

	public static Vector2 WorldOffset
	{
		get; set;
	}

	public static float GKForceActionTime
	{
		get { return 5.0f; }
	}

	public static int SkillMax
	{
		get { return 10; }
	}

	public static int PointsDraw
	{
		get { return 1; }
	}

	public static int PointsWin
	{
		// A win is worth 3 points and a draw 1; no value for a loss is defined here.
		get { return 3; }
	}

	public static void ResetTimeScale()
	{
		TimeHandler.SetTimeScale( 1.0f, false );
	}
}
