/*
 * A persistent singleton holding the two match teams, debug and stadium switches, and kit lookups.
 * The first instance survives scene loads and loads formation mappings and league teams; any later
 * one destroys itself. Setup variants reset both teams, assign player or AI control, put team1 on
 * the left and pick AI settings; PrepareForGame then gives each team a formation, and StartGame
 * starts both and raises EventTeamsLoaded. While no sequence runs, Update makes whichever team is
 * closer to a loose ball the offense, except in multiplayer or after a PC player's pass, and
 * throw-ins and some corners pause this until someone takes the ball.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TeamManager : MonoBehaviour
{
    protected static TeamManager s_instance = null;

    public static event Action<Team, Team> EventTeamsLoaded;

    public bool m_inactivateAITeam = true;
    public bool m_useCurvedShots = true;

    public bool m_applyNoise = true;

    public bool m_matchSkip = false;
    public bool m_penaltyTest = false;
    public bool m_overwriteStats = false;

    public bool m_dribbleTowardsGoal = false;
    public bool m_showGoalKeeperBox = false;
    public bool m_ignoreBehindDribble = false;
    public bool m_tutorialGoalKeeper = false;

    public bool m_shotNoiseForceOnly = true;
    public bool m_playerStatsAffectShots = false;

    public PitchBuilder.EPitchType m_pitchType;
    public int m_stadiumHeight = 2;
    public float m_crowdFullness = 0.5f;
    public float m_bannerFullness = 1f;
    public bool m_useStadiumOverrides = false;

    public Team m_team1 = null;
    public Team m_team2 = null;

    public SpriteKitManager m_spriteKitManager;

    private List<TeamData> m_teamInfos;
    private FormationMappings m_formationMappings;

    /// <summary>
    /// Cleared by OnSequenceActivate and set again in Update once the ball has a possessor.
    /// </summary>
    bool m_useAutoOffenseDefense = true;

    public static TeamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                // Throws rather than returning null; callers that may run without a manager should
                // check HasInstance first.
                throw new UnityException("TeamManager: Missing instance!");
            }

            return s_instance;
        }
    }

    public static bool HasInstance
    {
        get
        {
            return s_instance != null;
        }
    }

    public bool InactivateAITeam { get { return m_inactivateAITeam; } }
    public bool MatchSkip { get { return m_matchSkip; } }
    public bool OverwriteStats { get { return m_overwriteStats; } }
    public bool PenaltyTest { get { return m_penaltyTest; } }
    public bool UseCurvedShots { get { return m_useCurvedShots; } }
    public bool DribbleTowardsGoal { get { return m_dribbleTowardsGoal; } }
    public bool ShowGoalKeeperBox { get { return m_showGoalKeeperBox; } }
    public bool IgnoreBehindDribble { get { return m_ignoreBehindDribble; } }
    public bool TutorialGoalKeeper { get { return m_tutorialGoalKeeper; } }
    public bool PlayerStatsAffectShots { get { return m_playerStatsAffectShots; } }
    public PitchBuilder.EPitchType PitchType { get { return m_pitchType; } }
    public int StadiumHeight { get { return m_stadiumHeight; } }
    public float CrowdFullness { get { return m_crowdFullness; } }
    public float BannerFullness { get { return m_bannerFullness; } }
    public bool PlayerTeamUnderAIControl { get; set; }

    public List<TeamData> TeamInfos { get { return m_teamInfos; } }
    public FormationMappings FormationMappings { get { return m_formationMappings; } }

    public Team HomeTeam { get { return m_team1; } }
    public Team AwayTeam { get { return m_team2; } }
    /// <summary>
    /// Decided by team1 alone: if team1 isn't player-controlled, team2 is returned whether or not
    /// it is.
    /// </summary>
    public Team PlayerControlledTeam { get { return (m_team1.IsPlayerControlled ? m_team1 : m_team2); } }
    public Team OpponentControlledTeam { get { return (m_team1.IsPlayerControlled ? m_team2 : m_team1); } }

    public CompetitionAISettings  AISettings { get; set; }

    /// <summary>
    /// Clearing the static field lets the next instance's Awake register itself.
    /// </summary>
    public static void Destroy()
    {
        if (s_instance != null)
            Destroy(s_instance.gameObject);
        s_instance = null;
    }

    protected virtual void Awake()
    {

        // Only the first instance survives; a later one is destroyed before it loads anything.
        if (s_instance != null)
        {
            Debug.LogWarning("Got multiple team managers....");
            Destroy(gameObject);
            return;
        }
        else
        {
            s_instance = this;
        }

        DontDestroyOnLoad(gameObject);

        LoadFormations();
        LoadTeams(1);
    }

    public void LoadTeams(int leagueRank)
    {
        // Only the first call fetches; once m_teamInfos is set, later calls do nothing even with
        // another leagueRank.
        if (m_teamInfos == null)
        {
            m_teamInfos = CareerTeamDataManager.GetTeamsByLeagueRank(1, leagueRank, -1, 2, true);
        }
    }

    public void LoadFormations()
    {
        // Mappings are built once; later calls return straight away.
        if (m_formationMappings == null)
        {
            m_formationMappings = new FormationMappings();
            if (!m_formationMappings.Populate())
            {
                UnityEngine.Debug.LogError("Failed to populate formation mappings!");
                return;
            }
        }
    }

    public EFormationType[] GetAvailableFormations()
    {
        return m_formationMappings.GetAvailableFormations();
    }

    /// <summary>
    /// AI settings always come from the side the player doesn't control.
    /// </summary>
    public void SetupQuickMatch(FullTeamData homeTeam, FullTeamData awayTeam, bool homeIsPlayerTeam)
    {
        m_team1.Reset();
        m_team2.Reset();

        m_team1.Setup(homeTeam, homeIsPlayerTeam, false);
        m_team2.Setup(awayTeam, !homeIsPlayerTeam, false);
        m_team1.IsLeftSide = true;

        AISettings = homeIsPlayerTeam ? awayTeam.AISettings : homeTeam.AISettings;

        homeTeam.Initialize();
        awayTeam.Initialize();
    }

    /// <summary>
    /// Same as SetupQuickMatch but without initializing the team data.
    /// </summary>
    public void SetupMultiplayer(FullTeamData homeTeam, FullTeamData awayTeam, bool homeIsPlayerTeam)
    {
        m_team1.Reset();
        m_team2.Reset();

        m_team1.Setup(homeTeam, homeIsPlayerTeam, false);
        m_team2.Setup(awayTeam, !homeIsPlayerTeam, false);
        m_team1.IsLeftSide = true;

        AISettings = homeIsPlayerTeam ? awayTeam.AISettings : homeTeam.AISettings;
    }

    public void Setup(TeamData homeTeam, TeamData awayTeam)
    {
        FullTeamData home = homeTeam.GetFullTeamData();
        FullTeamData away = awayTeam.GetFullTeamData();
        Setup(home, away);
    }

    public void Setup(FullTeamData homeTeam, FullTeamData awayTeam)
    {
        m_team1.Reset();
        m_team2.Reset();

        // Control comes from each team's own IsPlayerTeam flag.
        m_team1.Setup(homeTeam, homeTeam.IsPlayerTeam, false);
        m_team2.Setup(awayTeam, awayTeam.IsPlayerTeam, false);

        // OpponentControlledTeam reads the control flags the two Setup calls just set, so this
        // must follow them.
        Team aiTeam = OpponentControlledTeam;

        Formation formation = Formation.GenerateFormationFromTeam(aiTeam);
        if (formation != null)
        {
            aiTeam.Info.selectedFormation = formation.Type;
        }
        else
        {
            Debug.LogError("Failed to set correct formation type!");
        }
        // team1 always starts on the left; SwitchSides swaps this later.
        m_team1.IsLeftSide = true;

        homeTeam.Initialize();
        awayTeam.Initialize();
    }

    public void Setup(MatchUp matchUp)
    {
        // With the home team under PC control the AI plays the away side, so its settings are
        // taken.
        if (matchUp.MatchUpType == MatchUp.EMatchUpType.HomeTeamPC)
        {
            AISettings = matchUp.AwayTeam.AISettings;
        }
        else
        {
            AISettings = matchUp.HomeTeam.AISettings;
        }
        Setup(matchUp.HomeTeam, matchUp.AwayTeam);
    }

    /// <summary>
    /// When forcing and neither side is a player team, home becomes the player team and away the
    /// AI. Unlike the other Setup variants, this branch doesn't reset the teams.
    /// </summary>
    public void Setup(FullTeamData homeTeam, FullTeamData awayTeam, bool forcePlayerTeam)
    {
        if (forcePlayerTeam)
        {
            bool isRandomPlayerTeam = !homeTeam.IsPlayerTeam && !awayTeam.IsPlayerTeam;
            m_team1.Setup(homeTeam, isRandomPlayerTeam ? true : homeTeam.IsPlayerTeam, true);
            m_team2.Setup(awayTeam, isRandomPlayerTeam ? false : awayTeam.IsPlayerTeam, true);
            m_team1.IsLeftSide = true;
        }
        else
        {
            Setup(homeTeam, awayTeam);
        }
    }

    [Obsolete]
    public void PrepareForGame(EFormationType pcFormation, bool forcePrepare = false)
    {
        if (AISettings == null)
        {
            Debug.LogWarning("Trying to start game without AI settings");
            AISettings = CompetitionAISettings.GetDefaultSettings();
        }

        Formation formation = m_team1.IsPlayerControlled ? LoadFormation(pcFormation) : Formation.GenerateFormationFromTeam(m_team1);
		m_team1.PrepareForGame(formation, forcePrepare);

        formation = m_team2.IsPlayerControlled ? LoadFormation(pcFormation) : Formation.GenerateFormationFromTeam(m_team2);
		m_team2.PrepareForGame(formation, forcePrepare);
    }

    public void PrepareForGame()
    {
        if (AISettings == null)
        {
            Debug.LogWarning("Trying to start game without AI settings");
            AISettings = CompetitionAISettings.GetDefaultSettings();
        }

        // Multiplayer looks up each team's stored selectedFormation; other modes let
        // Formation.FinalizeFormation choose.
        if (GameMode.IsMultiplayer())
        {
            Debug.Log(string.Format("{0} => {1}", m_team1.Info.name, m_team1.Info.selectedFormation));
            Debug.Log(string.Format("{0} => {1}", m_team2.Info.name, m_team2.Info.selectedFormation));
            m_team1.PrepareForGame(LoadFormation(m_team1.Info.selectedFormation), false);
            m_team2.PrepareForGame(LoadFormation(m_team2.Info.selectedFormation), false);
        }
        else
        {
            m_team1.PrepareForGame(Formation.FinalizeFormation(m_team1), false);
            m_team2.PrepareForGame(Formation.FinalizeFormation(m_team2), false);
        }
    }

    public void UpdatePlayerTeamFormation(EFormationType formationType)
    {
        PlayerControlledTeam.PrepareForGame(LoadFormation(formationType), false);
    }

    private Formation LoadFormation(EFormationType formationType)
    {
        return FormationMappings.GetFormation(formationType);
    }

    public void StartGame(bool forceAllBenched = false)
    {
 		m_team1.StartGame(forceAllBenched);
        m_team2.StartGame(forceAllBenched);

		// OnSequenceActivate can pause auto offense/defense only between StartGame and EndGame.
		SequenceOverseer.OnSequenceActivated += OnSequenceActivate;

        // Raised after both teams have started, so listeners see the started teams.
        if (EventTeamsLoaded != null)
        {
            EventTeamsLoaded(m_team1, m_team2);
        }
    }

    public void EndGame()
    {
		SequenceOverseer.OnSequenceActivated -= OnSequenceActivate;

        m_team1.EndGame();
        m_team2.EndGame();
    }

    void Update()
    {
        // No switching without both teams, a ball and a session, or while a sequence runs.
        if (m_team1 == null || m_team2 == null || !Ball.HasInstance ||
            !GameSession.Exists() || GameSession.IsRunningAnySequence)
        {
            return;
        }

        Ball ball = Ball.Instance;
        if (!m_useAutoOffenseDefense)
        {
            // Auto switching stays paused until the ball has a possessor, then resumes in the same
            // frame.
            if (ball.PlayerInPossession != null)
            {
                m_useAutoOffenseDefense = true;
            }
            else
            {
                return;
            }
        }

        if (GameMode.IsMultiplayer())
        {
            return;
        }

        // Only a loose ball counts, and not right after a pass by a PC player.
        if (ball.IsLoose && (ball.LastPassingPlayer == null || !ball.LastPassingPlayer.IsPCPlayer))
        {
            Vector2 ballPosition = ball.Position;
            Player team1Closest = m_team1.FindClosestPlayer(ballPosition, false);
            Player team2Closest = m_team2.FindClosestPlayer(ballPosition, false);

            if (team1Closest != null && team2Closest != null)
            {
                Vector2 team1Dist = ballPosition - team1Closest.Physics.Position;
                Vector2 team2Dist = ballPosition - team2Closest.Physics.Position;

                // Squared distances keep the comparison without square roots: team1 at 3 units (9)
                // and team2 at 4 (16) makes team1 the offense. On a tie team1 defends.
                m_team1.SetIsOffense(team1Dist.sqrMagnitude < team2Dist.sqrMagnitude);
                m_team2.SetIsOffense(!m_team1.IsOffense);
            }
        }
    }

    // Changes isLeftSide
    public void SwitchSides()
    {
        bool leftSide = m_team1.IsLeftSide;
        m_team1.IsLeftSide = m_team2.IsLeftSide;
        m_team2.IsLeftSide = leftSide;
    }

    public Team GetTeam(bool leftTeam)
    {
        if (leftTeam)
        {
            return m_team1.IsLeftSide ? m_team1 : m_team2;
        }
        else
        {
            return m_team1.IsLeftSide ? m_team2 : m_team1;
        }
    }

    // Supply a team and get the opposing team
    public Team GetOpposingTeam(Team team)
    {
        // Any team other than team1, including null, gets team1.
        return team == m_team1 ? m_team2 : m_team1;
    }

    public bool IsMemberOfTeam(Player player, Team team)
    {
        if (team == null)
        {
            return false;
        }
        return team.IsMemberOfTeam(player);
    }

    public Team TeamMembership(Player player)
    {
        // Any player not in team1 is reported as team2, even one in neither team.
        return m_team1.IsMemberOfTeam(player) ? m_team1 : m_team2;
    }

    public void ActivateTeamAIs(bool forceUpdateDesiredPositions = false)
    {
        TeamAI ai1 = m_team1.gameObject.GetComponent<TeamAI>();
        TeamAI ai2 = m_team2.gameObject.GetComponent<TeamAI>();

        // Both teams must carry a TeamAI component.
        ai1.enabled = true;
        ai2.enabled = true;

        // Make sure players update their desired positions
        if (forceUpdateDesiredPositions)
        {
            // Desired positions are based on the ball's cell, so they can only be refreshed while
            // a ball exists.
            if (Ball.HasInstance)
            {
                ai1.UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
                ai2.UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
            }
            else
            {
                Debug.LogError("ActivateTeamAIs :: NO BALL INSTANCE!");
            }
        }
    }

    public void DeactivateTeamAIs()
    {
        m_team1.gameObject.GetComponent<TeamAI>().enabled = false;
        m_team2.gameObject.GetComponent<TeamAI>().enabled = false;
    }

    public SpriteKit GetSpriteKitData(FullTeamData teamData, bool isHomeTeam)
    {
        string keyToUse = isHomeTeam ? teamData.homeKit : teamData.awayKit;
        // In career mode the player's own team always uses the plain kit.
        if (CareerManager.InCareer && CareerManager.PlayerTeamId == teamData.id)
        {
            keyToUse = "plain";
        }

        return GetSpriteKitData(keyToUse);
    }

    public SpriteKit GetSpriteKitData(string spriteKitKey)
    {
        if (m_spriteKitManager == null)
        {
            Debug.LogError("ERROR! No spritekitmanager is set!");
            return null;
        }

        // Kit keys are lowercased before the lookup.
        return m_spriteKitManager.GetSpriteKit(spriteKitKey.ToLower());
    }

    public Material GetSpriteKitMaterialSource()
    {
        if (m_spriteKitManager == null)
        {
            Debug.LogError("ERROR! No spritekitmanager is set!");
            return null;
        }

        return m_spriteKitManager.KitMaterial;
    }

    /// <summary>
    /// Fills colorDictionary with the team's kit colors. With changeIfSimilar, the home team's home
    /// kit is compared with the away team's away kit, and on any match this team's shirt is
    /// replaced and its kit data switched to plain.
    /// </summary>
    public void GetSpriteKitTeamColors(FullTeamData teamData, bool isHomeTeam, bool changeIfSimilar, Dictionary<ESpriteKitColorType, ColorDefinition> colorDictionary)
    {
        if (m_spriteKitManager == null)
        {
            Debug.LogError("ERROR! No spritekitmanager is set!");
            return;
        }

        m_spriteKitManager.GetTeamColors(teamData, isHomeTeam, colorDictionary);

        if (changeIfSimilar)
        {
            Dictionary<ESpriteKitColorType, ColorDefinition> theOtherTeamColors = new Dictionary<ESpriteKitColorType, ColorDefinition>();
            m_spriteKitManager.GetTeamColors(teamData, !isHomeTeam, theOtherTeamColors);

            FullTeamData homeTeamData = (isHomeTeam ? teamData : HomeTeam.Info);
            FullTeamData awayTeamData = (!isHomeTeam ? teamData : AwayTeam.Info);
            ColorDefinition homeShirtColor = null;
            ColorDefinition awayShirtColor = null;
            bool colorsMatch = false;

            // A plain kit compares only its shirt colour; any other kit also compares its
            // shirt-addition colour. A plain home kit against a patterned away kit gives 1 × 2 = 2
            // comparisons.
            int homeColorCount = (homeTeamData.homeKit.ToLower() == "plain" ? 1 : 2);
            int awayColorCount = (awayTeamData.awayKit.ToLower() == "plain" ? 1 : 2);
            for (int i = 0; i < homeColorCount; ++i)
            {
                ESpriteKitColorType type1 = (i == 0 ? ESpriteKitColorType.Shirt : ESpriteKitColorType.Shorts);
                for (int j = 0; j < awayColorCount; ++j)
                {
                    ESpriteKitColorType type2 = (j == 0 ? ESpriteKitColorType.Shirt : ESpriteKitColorType.Shorts);

                    homeShirtColor = (type1 == ESpriteKitColorType.Shirt ? ColorSettings.Current.GetShirtColor(homeTeamData.homeKitShirt) :
                                                                           ColorSettings.Current.GetShirtAdditionsColor(homeTeamData.homeKitShirtAddition));
                    awayShirtColor = (type2 == ESpriteKitColorType.Shirt ? ColorSettings.Current.GetShirtColor(awayTeamData.awayKitShirt) :
                                                                           ColorSettings.Current.GetShirtAdditionsColor(awayTeamData.awayKitShirtAddition));

                    if (m_spriteKitManager.DoesColorMatch(homeShirtColor, awayShirtColor))
                    {
                        colorsMatch = true;
                        // This leaves only the inner loop, but colorsMatch stays true, so further
                        // comparisons can't undo it.
                        break;
                    }
                }
            }

            if (colorsMatch)
            {
                // The replacement is judged against the other team's shirt colour; on success
                // teamData itself is rewritten with the new shirt and shorts names.
                if (m_spriteKitManager.ReplaceColor(ESpriteKitColorType.Shirt, (isHomeTeam ? ColorSettings.Current.GetShirtColor(awayTeamData.awayKitShirt) : ColorSettings.Current.GetShirtColor(homeTeamData.homeKitShirt)), ref colorDictionary))
                {
                    string shirt = colorDictionary[ESpriteKitColorType.Shirt].name;
                    string shorts = colorDictionary[ESpriteKitColorType.Shorts].name;
                    if (isHomeTeam)
                    {
                        teamData.homeKit = "plain";
                        Debug.Log("Home shirt - Color change from: " + teamData.homeKitShirt + " to " + shirt);
                    }
                    else
                    {
                        teamData.awayKit = "plain";
                        Debug.Log("Home shirt - Color change from: " + teamData.awayKitShirt + " to " + shirt);
                    }

                    if (isHomeTeam)
                    {
                        teamData.homeKitShirt = shirt;
                        teamData.homeKitShorts = shorts;
                    }
                    else
                    {
                        teamData.awayKitShirt = shirt;
                        teamData.awayKitShorts = shorts;
                    }
                }
                else
                {
                    Debug.LogError("FAILED TO CHANGE COLOR");
                }
            }
        }
    }

    public bool IsPlayerUnderAIControl()
    {
        return PlayerTeamUnderAIControl;
    }

    void OnSequenceActivate(ESequenceType type)
    {
        Ball ball = Ball.Instance;
        // Throw-ins always pause auto offense/defense; corners pause it only when a PC player last
        // had the ball.
        if ((ball.LastPlayerInPossession != null && ball.LastPlayerInPossession.IsPCPlayer && type == ESequenceType.CornerKick) ||
            type == ESequenceType.ThrowIn)
        {
            m_useAutoOffenseDefense = false;
        }
    }
}
