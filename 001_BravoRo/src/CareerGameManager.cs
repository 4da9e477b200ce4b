/*
 * Runs one career match. Start sets the weather from the career week, hooks the overtime, pre-end
 * and end callbacks into GameSession, starts achievement tracking and the session, and counts a
 * match played for each field player of the player-controlled team. Update advances the session
 * each frame while one exists. When the match ends, player records are saved, the score is
 * reported to CareerManager and the next round begins. OnDestroy unhooks the callbacks.
 */
using UnityEngine;
using SmartLocalization;

public class CareerGameManager : MonoBehaviour
{
	private void Start()
	{
		WeatherManager.SetupFromWeek( CareerManager.PlayerData.weekNumber );
		GameSession.OnOvertimeCheck += OnOverTimeCheck;
		GameSession.OnPreGameEnd += OnPreGameEnd;
		GameSession.OnGameEnded += OnGameEnded;
		AchievementHandler.StartGameTracking();
		GameSession.RegisterEvents();
		GameSession.StartGame( true, 15.0f );

		Team teamControlledByPlayer = TeamManager.Instance.PlayerControlledTeam;
		
		foreach( Player player in teamControlledByPlayer.AllFieldPlayers )
		{
			player.DynamicInfo.Records.IncrementMatchesPlayed();
		}
	}

	private void OnDestroy()
	{
		GameSession.OnOvertimeCheck -= OnOverTimeCheck;
		GameSession.OnPreGameEnd -= OnPreGameEnd;
		GameSession.OnGameEnded -= OnGameEnded;
	}

	private void Update()
	{
		if( !GameSession.Exists() )
		{
			return;
		}

		GameSession.Run();
	}
	
	private bool OnOverTimeCheck()
	{
		if( !CareerManager.InCareer )
		{
			return false;
		}

		Team homeTeam = TeamManager.Instance.HomeTeam;
		Team awayTeam = TeamManager.Instance.AwayTeam;
		GameStatistics homeTeamStats = GameSession.Stats.GetTeamStats( homeTeam );
		GameStatistics awayTeamStats = GameSession.Stats.GetTeamStats( awayTeam );
		// Overtime needs level goals and the competition's rule. At 2-2 the competition is asked;
		// at 2-1 the && stops early and it is never called.
		return ( homeTeamStats.Goals == awayTeamStats.Goals ) &&
			CareerManager.GetCurrentCompetition().ShouldMatchGotoOvertime( homeTeam.Info.id, homeTeamStats, awayTeam.Info.id, awayTeamStats );
	}

	private string OnPreGameEnd()
	{
		MenuMaster.returnFromGameMenu = MenuMaster.EReturnMenu.Career;

		// A null first unplayed fixture means the season is over, so the season-end text is
		// returned; otherwise an empty string.
		return ( CareerManager.GetFirstUnplayedFixtures( true ) == null ) ? LanguageManager.Instance.GetTextValue( "Loading.SeasonEnd" ) : string.Empty;
	}

	private void OnGameEnded()
	{
		Team teamControlledByPlayer = TeamManager.Instance.PlayerControlledTeam;

		//Register match for all players
		System.Collections.Generic.List<PlayerRecordData> playerRecords = new System.Collections.Generic.List<PlayerRecordData>();
		foreach( Player player in teamControlledByPlayer.AllFieldPlayers )
		{
			// Players without records are skipped, both here and for the bench.
			if( player.DynamicInfo.Records != null )
			{
				playerRecords.Add( player.DynamicInfo.Records );
			}
		}
		foreach( Player player in teamControlledByPlayer.BenchedPlayers )
		{
			if( player.DynamicInfo.Records != null )
			{
				playerRecords.Add( player.DynamicInfo.Records );
			}
		}

		PlayerRecordData.SaveRecords( playerRecords );
		GameSession.Stats.UpdateCareerSummary();

		CareerManager.PlayerMatchOver( GameSession.Stats.GetTeamStats( teamControlledByPlayer ), GameSession.Stats.GetTeamStats( TeamManager.Instance.OpponentControlledTeam ) );
		// The result is reported before NextRound moves the career on.
		CareerManager.NextRound();
	}
}
