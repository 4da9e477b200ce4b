/*
 * Stores the current match mode statically. StartGame creates a new GameHandler object with that
 * mode's manager component.
 */
using UnityEngine;

public static class GameMode
{
	public enum EMode
	{
		Career,
		Multiplayer,
		QuickMatch
	}

	public static EMode mode
	{
		get;
		set;
	}

	public static bool IsCareer()
	{
		return ( mode == EMode.Career );
	}

	public static bool IsMultiplayer()
	{
		return ( mode == EMode.Multiplayer );
	}

	public static MonoBehaviour StartGame()
	{
		// A new GameHandler object is created on every call.
		GameObject gameHandler = new GameObject( "GameHandler" );
		if( mode == EMode.Career )
		{
			return gameHandler.AddComponent<CareerGameManager>();
		}
		else if( mode == EMode.QuickMatch )
		{
			return gameHandler.AddComponent<QuickGameManager>();
		}
		else
		{
			// Every mode other than Career and QuickMatch, which is Multiplayer, gets
			// MPGameManager.
			return gameHandler.AddComponent<MPGameManager>();
		}
	}
}
