using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Team : MonoBehaviour {
	#region - classes -
	private class ClosestPlayerComparer : IComparer<Player> {
		/// <summary>
		/// Fallen or sliding players compare as greater whichever side they are on, so they sink to
		/// the end. When both players are down, the ordering between them is left to the sort.
		/// </summary>
		public int Compare(Player x, Player y) {
			// Players that fell over or are sliding are
			// put at the end of the list.
			if (x.FellOver || x.IsSliding) {
				return 1;
			}

			if (y.FellOver || y.IsSliding) {
				return -1;
			}

			// Otherwise players sort in ascending order of the CompareDistance their caller
			// assigned before sorting.
			if (x.CompareDistance > y.CompareDistance) {
				return 1;
			}

			if (x.CompareDistance < y.CompareDistance) {
				return -1;
			}

			return 0;
		}
	}

	// Class for sorting players by their distances to a set point.
	class SortedPlayer {
		public Player player;
		public float distance;
	}
	#endregion

	#region - delegates -
	public Action<bool, Player> OnDefenderChange;

	public static Action<Player> EventOneTwoRunStart = null;
	public static Action<Player> EventOneTwoRunEnd = null;

	public static Action<Player, Vector2> EventPCPassToPointRequested = null;
	#endregion

	#region - public properties -
	public FullTeamData Info {
		get { return m_info; }
	}

	public Formation Formation {
		get { return m_formation; }
	}

	public string TeamName {
		get { return m_info.name; }
	}

	public List<Player> FieldPlayers {
		get { return m_fieldPlayers; }
	}

	public List<Player> AllFieldPlayers {
		get { return m_allFieldPlayers; }
	}

	public List<Player> BenchedPlayers {
		get { return m_benchedPlayers; }
	}

	public Player GoalKeeper {
		get { return m_goalKeeper; }
	}

	public Player BestPositionedPlayer {
		get { return m_bestPositionedPlayers == null ? null : m_bestPositionedPlayers.FirstOrDefault(); }
		// Setting this property replaces the whole list with the single given player.
		set { m_bestPositionedPlayers.Clear(); m_bestPositionedPlayers.Add(value); }
	}
	public List<Player> BestPositionedPlayers {
		get { return m_bestPositionedPlayers; }
	}

	public Player Receiver { get; private set; } // Current main receiver of a pass
	public Player OneTwoPasser { get; private set; }
	public Player OneTwoReceiver { get; private set; }

	// Pass spline has its own support to measure its length (lenght readonly => spline.Length)
	// But we also play with candidate passes.. so it makes sense to cache the value here as we 
	// will access it often.
	public float? PassLengthSqr { get; private set; }
	public Vector2? PassSource { get; private set; }
	public Vector2? PassDestination { get; private set; }
	public bool PassToPointActive { get; private set; } // Pall may change destination if passed to point is intercepted

	public Player Defender { get; set; }
	public Player DefenderPressureTarget { get; set; }

	public List<Player> ZoneDefenders {
		get { return m_aiZoneDefenders; }
	}

	public int DefendingPlayers {
		get { return 1 + m_info.addDefenders; }
	}

	public float SlideTacklChance {
		get { return m_info.slideChance; }
	}

	public bool IsLeftSide {
		get; set;
	}

	public bool IsOffense {
		get { return m_isOffense; }
	}

	public bool IsDefense {
		get { return (Ball.Instance.IsLoose == false && m_isOffense == false); }
	}

	public float OffsideLine {
		get; set;
	}

	public bool IsPlayerControlled {
		get { return m_isPlayerControlled; }
	}

	public bool DisableUpdate {
		get; set;
	}

	public Vector2 GoalCenterPos {
		get { return GameGlobals.Pitch.GetGoalLineCenter(IsLeftSide); }
	}

	public SupportRunners SupportRunners {
		get { return m_supportRunners; }
	}
	#endregion

	#region - editor exposed -
	public GameObject m_playerParent;
	public GameObject m_playerPrefab;
	#endregion

	#region - private properties -
	// Data
	private FullTeamData m_info;
	private Formation m_formation;

	// Players
	private List<Player> m_fieldPlayers;
	private List<Player> m_allFieldPlayers;
	private List<Player> m_benchedPlayers;
	private Player m_goalKeeper;

	// Comparer for getting rid of null references when sorting players by their distance
	private ClosestPlayerComparer m_fieldPlayersComparer = new ClosestPlayerComparer();
	private List<Player> m_bestPositionedPlayers = new List<Player>();

	// Game data
	private bool m_isOffense;
	private bool m_isPlayerControlled;
	private bool m_forceChangePitchIndex;
	private float m_passToPointSkipSqrMagnitude;

	private SupportRunners m_supportRunners = new SupportRunners();

	// Defense
	private int m_aiZoneMaxDefenders;
	private List<Player> m_aiZoneDefenders = new List<Player>();
	private Player m_aiZoneTargetPlayer;
	#endregion

	#region - life cycle -
	private void Awake() {
		DisableUpdate = false;

		KickOffSequence.OnPlayerInPosition += OnKickOffPlayerInPosition;
		Ball.EventBallPossessionChanged += OnBallPossessionChanged;
		FoulCheck.EventFoulOccurred += OnFoul;

		if (GameGlobals.BallOut != null) {
			GameGlobals.BallOut.EventBallOut += OnBallOut;
		}

		// The pool is pre-filled up to the list's capacity of 11 so that FindClosestPlayers can
		// index into it without allocating.
		for (int i = 0; i < sortedPlayers.Capacity; i++) {
			sortedPlayers.Add(new SortedPlayer());
		}
	}

	private void OnDestroy() {
		KickOffSequence.OnPlayerInPosition -= OnKickOffPlayerInPosition;
		Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
		FoulCheck.EventFoulOccurred -= OnFoul;

		if (GameGlobals.BallOut != null) {
			GameGlobals.BallOut.EventBallOut -= OnBallOut;
		}
	}
	#endregion

	// Setup
	public void Setup(FullTeamData teamData, bool isPlayerControlled = false, bool skipRecords = false) {
		m_info = teamData;
		m_isPlayerControlled = isPlayerControlled;

		if (isPlayerControlled && CareerManager.InCareer) {
			// In career mode the player's team uses the global zone limit. Other teams use their
			// own limit, falling back to the global one when it is zero or less.
			m_aiZoneMaxDefenders = GameSettings.Current.aiPlayerZoneMaxDefenders;
		} else {
			m_aiZoneMaxDefenders = teamData.aiZoneMaxDefenders;
			if (m_aiZoneMaxDefenders <= 0) {
				m_aiZoneMaxDefenders = GameSettings.Current.aiZoneMaxDefenders;
			}
		}

		AssignPlayerDynamicInfos(isPlayerControlled && !skipRecords);
	}

	// Clear
	public void ClearAll() {
		ClearBestPositionedPlayers();

		// The receiver is captured before it is cleared so that it can be sent back to its
		// formation cell for the current ball position.
		Player receiver = Receiver;
		SetReceiver(null);

		Defender = null;

		ClearOneTwo();

		// Sendoff
		if (receiver != null && Ball.HasInstance) {
			int ballCellId = PitchPositionHelper.GetBallCellId(Ball.Instance.BallCell);
			receiver.Physics.SetDesiredPosition(GetPlayerCell(ballCellId, (int)(receiver.PitchIndex)));
		}
	}

	// Get the dynamic information so that we can build upon the player's experience, that carries 
	// from one match to the next
	public void AssignPlayerDynamicInfos(bool isPlayerTeam) {
		// Only a career carries the players' experience from one match to the next.
		if (GameMode.mode != GameMode.EMode.Career) {
			return;
		}

		// The player's team loads persisted info, while other teams get empty info that carries
		// nothing over.
		if (isPlayerTeam != false) {
			for (int i = 0; i < m_info.Players.Count; ++i) {
				m_info.Players[i].LoadOrCreateDynamicInfo(isPlayerTeam);
			}
		} else {
			for (int i = 0; i < m_info.Players.Count; ++i) {
				m_info.Players[i].CreateEmptyDynamicInfo();
			}
		}
	}

	// Reset to re-use instanced object, gameobjects and such
	public void Reset() {
		// Destroy old instances
		if (m_allFieldPlayers != null) {
			foreach (Player player in m_allFieldPlayers) {
				Destroy(player.gameObjectCached);
			}
			m_allFieldPlayers.Clear();
		}

		if (m_benchedPlayers != null) {
			foreach (Player player in m_benchedPlayers) {
				Destroy(player.gameObject);
			}
			m_benchedPlayers.Clear();
		}

		if (m_fieldPlayers != null) {
			m_fieldPlayers.Clear();
		}

		// Set all class references to null
		m_info = null;
		m_formation = null;
		m_fieldPlayers = null;
		m_allFieldPlayers = null;
		m_benchedPlayers = null;
		m_goalKeeper = null;
		// After a reset the best-positioned list is null until StartGame recreates it. The setter
		// above would then throw.
		m_bestPositionedPlayers = null;
		Receiver = null;
		Defender = null;

		// Reset game data
		m_isOffense = false;
		IsLeftSide = false;
		m_forceChangePitchIndex = false;
	}

	// Setup this instance for a specific match
	public void PrepareForGame(Formation formation, bool forceSetup = false) {
		m_formation = formation;
		m_forceChangePitchIndex = forceSetup;
	}

	private void Update() {
		if (Ball.HasInstance == false || DisableUpdate) {
			return;
		}

		Ball ball = Ball.Instance;
		Player ballInPossession = Ball.Instance.PlayerInPossession;

		// Check if we can supress ball velocity if we know we are waiting 
		// for a receiver of a passed-to-point play.
		if (PassToPointActive && Receiver != null) {
			// We update the pass vector constantly, so that the player has a chance 
			// to find the ball as quickly as possible.
			if (PassDestination.HasValue) {
				// Native implementation
				if (PassLengthSqr.HasValue) {
					// Re-targeting only starts after the ball has covered half the pass length.
					// The comparison is done in squared units, so the factor of 0.5 corresponds to
					// about 71% of the real distance.
					if ((ball.Position - PassSource.Value).sqrMagnitude >= (PassLengthSqr * 0.5f)) {
						if (ball.WillReachTarget(PassDestination.Value) == false) {
							Vector2 sourceToDest = ball.Position - PassDestination.Value;
							// A skip value of zero means no destination was given, so the ball is
							// re-targeted without a distance check.
							if (ball.IsStill3D || m_passToPointSkipSqrMagnitude == 0.0f || sourceToDest.sqrMagnitude < m_passToPointSkipSqrMagnitude) {
								Vector2 newBallDest = ball.StopPosition(1.0f);
								// The receiver is re-set with the ball's predicted stop point and
								// no source, so PassLengthSqr becomes null and this block stops
								// running until a new pass is set.
								SetReceiver(Receiver, newBallDest);

								// Also let the receiver run to the actual ground position..
								Receiver.Physics.SetDesiredPosition(newBallDest, true);
							}
						}
					}
				}
			}
		}

		// Offense Support
		if (GameSession.Exists() && !GameSession.IsRunningAnySequence && m_supportRunners != null && ballInPossession != null && ballInPossession.Team == this) {
			m_supportRunners.DoSupportFor(ballInPossession);
		}
		m_supportRunners.Run();

		// Clear defenders for zone if they are on a different target already!
		if (m_aiZoneTargetPlayer != null && ballInPossession != m_aiZoneTargetPlayer) {
			ClearDefenders();
		}
	}

	// Get support spots
	private void OnKickOffPlayerInPosition(Player player) {
		m_supportRunners.Setup(this);
	}

	public bool RegisterDefender(Player defender, Player target) {
		if (m_aiZoneDefenders.Contains(defender)) {
			return true;
		}

		// When the zone is full, the first registered defender that is farther from the target
		// than the newcomer is dropped. If none is farther, the list may grow beyond the maximum.
		if (m_aiZoneDefenders.Count >= m_aiZoneMaxDefenders) {
			Vector2 targetPosition = target.Physics.Position;
			foreach (var d in m_aiZoneDefenders) {
				if ((targetPosition - defender.Physics.Position).sqrMagnitude < (targetPosition - d.Physics.Position).sqrMagnitude) {
					if (OnDefenderChange != null) {
						OnDefenderChange(false, d);
					}
					m_aiZoneDefenders.Remove(d);
					break;
				}
			}
		}

		// All zone defenders must mark the same target, so a second target is refused until
		// ClearDefenders runs.
		if (m_aiZoneTargetPlayer != null && target != m_aiZoneTargetPlayer) {
			Debug.LogWarning("Already have defenders on other target!");
			return false;
		}

		m_aiZoneDefenders.Add(defender);
		m_aiZoneTargetPlayer = target;

		if (OnDefenderChange != null) {
			OnDefenderChange(true, defender);
		}

		return true;
	}

	private void ClearDefenders() {
		if (OnDefenderChange != null) {
			foreach (var defender in m_aiZoneDefenders) {
				OnDefenderChange(false, defender);
			}
		}

		m_aiZoneTargetPlayer = null;
		m_aiZoneDefenders.Clear();
	}
	#region - setup -
	public void StartGame(bool forceAllBenched = false) {
		if (m_forceChangePitchIndex) {
			// When a forced setup is requested, pitch indices are re-derived from a 4-4-2 mapping.
			// Players without a free slot go to the bench.
			var handler = TeamManager.Instance.FormationMappings.CreateHandler(EFormationType.T442);
			int index = 0;
			foreach (var player in Info.Players) {
				if (handler.FindPitchIndex(player.StartPosition, out index)) {
					player.DynamicInfo.CurrentPosition = player.StartPosition;
					player.DynamicInfo.PitchIndex = (EPitchIndex)index;
				} else if (handler.FindFirstFreePitchIndex(out index)) {
					player.DynamicInfo.CurrentPosition = player.StartPosition;
					player.DynamicInfo.PitchIndex = (EPitchIndex)index;
				} else {
					player.DynamicInfo.CurrentPosition = EFormationPosition.Benched;
					player.DynamicInfo.PitchIndex = EPitchIndex.Benched;
				}
			}
		}

		m_fieldPlayers = new List<Player>();
		m_bestPositionedPlayers = new List<Player>();
		m_allFieldPlayers = new List<Player>();
		m_benchedPlayers = new List<Player>();

		TeamManager teamManager = TeamManager.Instance;
		GameObject prefab = m_playerPrefab;

		bool isHomeTeam = (teamManager.HomeTeam == this);

		Dictionary<ESpriteKitColorType, ColorDefinition> spriteKitColors = new Dictionary<ESpriteKitColorType, ColorDefinition>();
		// In multiplayer the away team takes the alternate colours. Otherwise the team that is not
		// player-controlled does.
		teamManager.GetSpriteKitTeamColors(m_info, isHomeTeam, GameMode.IsMultiplayer() ? !isHomeTeam : !IsPlayerControlled, spriteKitColors);

		// Gather team information
		SpriteKit teamSpriteKit = teamManager.GetSpriteKitData(m_info, isHomeTeam);

		int playerCount = 0;

		foreach (PlayerData playerData in m_info.Players) {
			// Only a max of 7 player may be benched
			if (forceAllBenched == false) {
				if (playerData.DynamicInfo.PitchIndex == EPitchIndex.Benched) {
					// Players beyond seven on the bench, or with a bench index of seven or more,
					// are not spawned at all.
					if (m_benchedPlayers.Count >= 7 || playerData.DynamicInfo.BenchedIndex >= 7) {
						continue;
					}
				}
			}

			// Injured or banned players are skipped only if they are benched. A starting player in
			// that state is still spawned, with a warning.
			if (playerData.DynamicInfo.IsInjured || playerData.DynamicInfo.IsBanned) {
				if (playerData.DynamicInfo.PitchIndex == EPitchIndex.Benched) {
					continue;
				} else {
					Debug.LogWarning("Should not be any injured players in the top 11!");
				}
			}

			Player player = AddChild(m_playerParent, prefab).GetComponent<Player>();
			player.transform.localRotation = prefab.transform.localRotation;
			player.Setup(playerData, this);

			UIPlayer uiPlayer = player.GetComponent<UIPlayer>();

			// CREATE MATERIAL
			Material material = null;
			if (uiPlayer.PlayerMaterial != null) {
				material = uiPlayer.PlayerMaterial;
			} else {
				material = new Material(teamManager.GetSpriteKitMaterialSource());
			}

			// CREATE PALETTE
			ColorDefinition customSkinColor = ColorSettings.Current.GetSkinColor(playerData.skinColor);
			ColorDefinition customBootColor = ColorSettings.Current.GetBootColor(playerData.bootsColor);

			// The shared colour map is reused per player, so the skin and boot entries must be
			// overwritten every time the loop runs.
			if (spriteKitColors.ContainsKey(ESpriteKitColorType.Skin)) {
				spriteKitColors[ESpriteKitColorType.Skin] = customSkinColor;
			} else {
				spriteKitColors.Add(ESpriteKitColorType.Skin, customSkinColor);
			}
			if (spriteKitColors.ContainsKey(ESpriteKitColorType.Boots)) {
				spriteKitColors[ESpriteKitColorType.Boots] = customBootColor;
			} else {
				spriteKitColors.Add(ESpriteKitColorType.Boots, customBootColor);
			}

			Texture2D characterPalette = PaletteColorizer.CreatePalette(teamSpriteKit.Palette, spriteKitColors);

			// SETUP PLAYER
			material.SetTexture("_MainTex", teamSpriteKit.BodyTexture);
			material.SetTexture("_PaletteTex", characterPalette);

			uiPlayer.Setup(player, teamSpriteKit, material);

			//Setup Hair
			UIHair hair = uiPlayer.m_uihair;
			if (hair != null) {
				string playerHair = playerData.hairColor.ToLower();
				if (playerHair == "bald") {
					hair.Setup(true, null);
				} else {
					ColorDefinition customHairColor = ColorSettings.Current.GetHairColor(playerData.hairColor);

					SpriteKit hairSpriteKit = teamManager.GetSpriteKitData("hair_plain");

					Material hairMaterial = null;
					if (hair.HairMaterial != null) {
						hairMaterial = hair.HairMaterial;
					} else {
						hairMaterial = new Material(teamManager.GetSpriteKitMaterialSource());
					}

					Texture2D hairPalette = PaletteColorizer.CreatePalette(hairSpriteKit.Palette, customHairColor);
					hairMaterial.SetTexture("_MainTex", hairSpriteKit.BodyTexture);
					hairMaterial.SetTexture("_PaletteTex", hairPalette);

					hair.Setup(false, hairMaterial);
				}
			}

			// If this player is forced to play a position he is not good in, the technique stat is lowered
			if (playerData.DynamicInfo.CurrentPosition == EFormationPosition.GK && playerData.BestPosition != EFormationPosition.GK) {
				playerData.technique = 1;
			}

			if (forceAllBenched || playerData.DynamicInfo.PitchIndex == EPitchIndex.Benched) {
				player.BenchPlayer();
				m_benchedPlayers.Add(player);
			} else {
				player.gameObject.name = player.ToString();
				if (playerData.DynamicInfo.PitchIndex == EPitchIndex.GoalKeeper) {
					SetGoalKeeper(player);
				} else {
					m_fieldPlayers.Add(player);
				}
				m_allFieldPlayers.Add(player);
			}

			playerCount++;
		}

		// All three lists are ordered by PlayerNr so that index-based lookups are stable between
		// matches.
		m_allFieldPlayers.Sort((Player p1, Player p2) => { return p1.PlayerNr.CompareTo(p2.PlayerNr); });
		m_fieldPlayers.Sort((Player p1, Player p2) => { return p1.PlayerNr.CompareTo(p2.PlayerNr); });
		m_benchedPlayers.Sort((Player p1, Player p2) => { return p1.PlayerNr.CompareTo(p2.PlayerNr); });

		SequenceOverseer.OnSequenceActivated += OnSequenceActivate;
	}

	public void EndGame() {
		SequenceOverseer.OnSequenceActivated -= OnSequenceActivate;

		foreach (Player player in m_allFieldPlayers) {
			Destroy(player.gameObject);
		}
		foreach (Player player in m_benchedPlayers) {
			Destroy(player.gameObject);
		}
		m_allFieldPlayers = null;
		m_fieldPlayers = null;
		m_benchedPlayers = null;
		m_bestPositionedPlayers = null;

		Receiver = null;
		Defender = null;

		m_isOffense = false;
		IsLeftSide = false;
	}
	#endregion

	// Handle goalkeeper events in dertail
	public void SetGoalKeeper(Player player) {
		if (m_goalKeeper != null) {
			m_goalKeeper.PlayerAI.UpdateGoalKeeperStatus();
		}

		m_goalKeeper = player;
		m_goalKeeper.PlayerAI.UpdateGoalKeeperStatus();
	}

	public void RefreshColors() {
		TeamManager teamManager = TeamManager.Instance;
		bool isHomeTeam = (teamManager.HomeTeam == this);

		// Gather team information
		SpriteKit teamSpriteKit = teamManager.GetSpriteKitData(m_info, isHomeTeam);
		Dictionary<ESpriteKitColorType, ColorDefinition> spriteKitColors = new Dictionary<ESpriteKitColorType, ColorDefinition>();
		// This always uses the away-team rule and ignores control, which differs from the colour
		// rule in StartGame.
		teamManager.GetSpriteKitTeamColors(m_info, isHomeTeam, !isHomeTeam, spriteKitColors);

		foreach (Player player in m_allFieldPlayers) {
			UIPlayer uiPlayer = player.GetComponent<UIPlayer>();

			// CREATE MATERIAL
			Material material = null;
			if (uiPlayer.PlayerMaterial != null) {
				material = uiPlayer.PlayerMaterial;
			} else {
				material = new Material(teamManager.GetSpriteKitMaterialSource());
			}

			// CREATE PALETTE
			ColorDefinition customSkinColor = ColorSettings.Current.GetSkinColor(player.Info.skinColor);
			ColorDefinition customBootColor = ColorSettings.Current.GetBootColor(player.Info.bootsColor);

			if (spriteKitColors.ContainsKey(ESpriteKitColorType.Skin)) {
				spriteKitColors[ESpriteKitColorType.Skin] = customSkinColor;
			} else {
				spriteKitColors.Add(ESpriteKitColorType.Skin, customSkinColor);
			}
			if (spriteKitColors.ContainsKey(ESpriteKitColorType.Boots)) {
				spriteKitColors[ESpriteKitColorType.Boots] = customBootColor;
			} else {
				spriteKitColors.Add(ESpriteKitColorType.Boots, customBootColor);
			}

			Texture2D characterPalette = PaletteColorizer.CreatePalette(teamSpriteKit.Palette, spriteKitColors);

			// SETUP PLAYER
			material.SetTexture("_MainTex", teamSpriteKit.BodyTexture);
			material.SetTexture("_PaletteTex", characterPalette);

			uiPlayer.Setup(player, teamSpriteKit, material);

			//Setup Hair
			UIHair hair = uiPlayer.m_uihair;
			if (hair != null) {
				string playerHair = player.Info.hairColor.ToLower();
				if (playerHair == "bald") {
					hair.Setup(true, null);
				} else {
					ColorDefinition customHairColor = ColorSettings.Current.GetHairColor(player.Info.hairColor);

					SpriteKit hairSpriteKit = teamManager.GetSpriteKitData("hair_plain");

					Material hairMaterial = null;
					if (hair.HairMaterial != null) {
						hairMaterial = hair.HairMaterial;
					} else {
						hairMaterial = new Material(teamManager.GetSpriteKitMaterialSource());
					}

					Texture2D hairPalette = PaletteColorizer.CreatePalette(hairSpriteKit.Palette, customHairColor);
					hairMaterial.SetTexture("_MainTex", hairSpriteKit.BodyTexture);
					hairMaterial.SetTexture("_PaletteTex", hairPalette);

					hair.Setup(false, hairMaterial);
				}
			}
		}
	}

	private GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Wrapper Methods
	public Cell GetPlayerCell(int ballCellId, int playerPitchIndex) {
		if (IsLeftSide == false) {
			// For the right-side team the ball cell id is mirrored across the grid, because the
			// formation's cell mapping is authored from the left side. For example, on a 4x3 ball
			// grid, cell 0 becomes 11 and cell 11 becomes 0.
			ballCellId = (GameGlobals.Pitch.BallGrid.GetLength(0) * GameGlobals.Pitch.BallGrid.GetLength(1) - 1) - ballCellId;
			try {
				Cell tempCell = this.Formation.CellMapping[ballCellId][playerPitchIndex];
				// The mapped player cell is mirrored back on both axes so that the right-side team
				// gets the point-symmetric position on the player grid.
				tempCell.X = GameGlobals.Pitch.PlayerGrid.GetLength(0) - 1 - tempCell.X;
				tempCell.Y = GameGlobals.Pitch.PlayerGrid.GetLength(1) - 1 - tempCell.Y;
				return tempCell;
			} catch (Exception) {
				Debug.LogError("Failed to find pitch index: " + playerPitchIndex + " ball cell: " + ballCellId);
			}
		} else {
			try {
				return this.Formation.CellMapping[ballCellId][playerPitchIndex];
			} catch (Exception) {
				Debug.LogError("Failed to find pitch index: " + playerPitchIndex + " ball cell: " + ballCellId);
			}
		}

		// A ball cell or pitch index missing from the mapping is logged and yields a default Cell
		// instead of throwing, so callers always receive a value.
		return default(Cell);
	}

	public bool IsBestPositionedPlayer(Player player) {
		if (m_bestPositionedPlayers == null || m_bestPositionedPlayers.Count == 0) {
			return false;
		}
		// When the player-controlled team is defending, only the first best-placed player counts,
		// so that a single player is selectable.
		if (this == TeamManager.Instance.PlayerControlledTeam && !IsOffense) {
			return m_bestPositionedPlayers.FirstOrDefault() == player;
		}
		return m_bestPositionedPlayers.Contains(player);
	}

	// Belongs to the ball class, since the ball is responsible for who is the best positioned
	// player for intercepting the ball stream.
	public void DetermineClosestPlayer() {
		ClearBestPositionedPlayers();

		float dist = float.MaxValue;
		bool skipPlayer = false;
		foreach (Player player in m_fieldPlayers) {
			// Skipped players keep a distance of MaxValue, so they sort last but can still be
			// chosen when no other player is eligible.
			if (Ball.Instance.PlayerInPossession == player || !player.CanBeControlled || !player.gameObject.activeSelf) {
				skipPlayer = true;
			}

			if (player.FellOver || player.IsSliding) {
				skipPlayer = true;
			}

			if (player == Defender) {
				skipPlayer = true;
			}

			if (IsRecentPasser(player)) {
				skipPlayer = true;
			}

			if (player.IsHeading && !player.IsReceivingPass) {
				skipPlayer = true;
			}

			if (skipPlayer) {
				dist = float.MaxValue;
			} else {
				dist = (player.Physics.Position - Ball.Instance.Position).sqrMagnitude;
			}

			player.CompareDistance = dist;

			skipPlayer = false;
		}

		// Performance: implement class which implements IComparer reverse test
		m_fieldPlayers.Sort(m_fieldPlayersComparer);
		// This assumes at least one field player. An empty list would throw here.
		m_bestPositionedPlayers.Add(m_fieldPlayers[0]);
	}

	private bool IsRecentPasser(Player player) {
		if (!Ball.HasInstance || !PlayerController.HasInstance) {
			return false;
		}

		var ball = Ball.Instance;
		// A player who just passed, and who is still the last to touch the ball, is excluded from
		// chasing the ball immediately afterwards.
		if (ball.LastPlayerInPossession == player
			&& ball.LastPlayerToTouch == player
			&& PlayerController.Instance.LastActionTaken == InputTimer.EActionType.Pass
			){
			return true;
		}

		return false;
	}

	public void DetermineBestPositionedDefender() {
		ClearBestPositionedPlayers();

		Vector2 ownGoalCenter = this.GoalCenterPos;
		// This assumes a player is in possession and dereferences that player directly, so the
		// method must not be called while the ball is free.
		Vector2 playerInPossessionPosition = Ball.Instance.PlayerInPossession.Physics.Position;

		// Get direction from opponent possession stream to own goal line
		Vector2 directionOpponentToOwnGoalLine = (ownGoalCenter - playerInPossessionPosition).normalized;

		// Try to draw a normal from the opponent's attacker to the goal line, this is like
		// a direct defensive position the closest defender should go to to defend this pass
		Vector2 goalLineNormalizedLine = directionOpponentToOwnGoalLine * Player.DefensiveDistance;

		// Do not draw the line from the player in possession, if this is a pass
		bool hasPointOfBall = false;
		if (Ball.Instance.IsLoose) {
			try {
				Player receiverOpponent = TeamManager.Instance.GetOpposingTeam(this).Receiver;
				if (receiverOpponent != null) {
					// While the ball is loose, the defend point is taken from the opponent's pass
					// receiver rather than from the player in possession.
					goalLineNormalizedLine += receiverOpponent.Physics.Position;
					hasPointOfBall = true;
				}
			} catch (Exception ex) {
				Debug.LogError("Failed to get possible receiver in opponent team! Details: " + ex.ToString());
			}
		}

		// Add to the goal line normal if we didn't use another point of interest like a 
		// pass receiver
		if (!hasPointOfBall) {
			goalLineNormalizedLine += Ball.Instance.PlayerInPossession.Physics.Position;
		}

		// In-range defenders are ranked from -500 upwards in steps of 0.1, so they always sort
		// ahead of players scored by distance. Among themselves they keep list order.
		float dist = -500.0f;
		float bias = 500.0f;
		foreach (Player player in m_fieldPlayers) {
			if (player == Defender) {
				// The current Defender starts at MaxValue, but the checks below still overwrite
				// this value in every case.
				player.CompareDistance = float.MaxValue;
			}

			// Distance from the position -> goal line
			float distToDefendPosition = (goalLineNormalizedLine - player.Physics.Position).magnitude;

			// Direct distance from the player in question to the attacker
			float distToAttacker = (Ball.Instance.Position - player.Physics.Position).magnitude;

			// When we defend in pairs, we will prefer defenders that follow from behind
			// Vector from goalLineNormalized -> ownGoalCenter
			Vector2 tempGoalLineLine = ownGoalCenter - goalLineNormalizedLine;

			// Vector from goalLineNormalizedLine -> player
			Vector2 tempDefenderLine = player.Physics.Position - goalLineNormalizedLine;
			// Calculate the dot product of the two normalized vector to see if we are on the
			// correct side
			float angleFactor =  Vector2.Dot(tempDefenderLine.normalized, tempGoalLineLine.normalized);

			// Same for the player -> ball position (which is also a direct result of the attack, 
			// in opposite direction)
			float ballDotMyFactor = Vector2.Dot(directionOpponentToOwnGoalLine, (player.Physics.CollisionPoint - Ball.Instance.PlayerInPossession.Physics.Position).normalized);

			if (distToAttacker < Player.DefensiveDistance || distToDefendPosition < Player.DefensiveDistance) {
				// If we are below the threshold of a defensive distance, start from very low and 
				// increase by a minimum.
				player.CompareDistance = dist;
				dist += 0.1f;
			} else {
				// A player behind the defend point relative to the goal and also behind the
				// attacker is pushed back by a bias of 500. For example, a player at distance 12
				// scores 512 instead of 12.
				player.CompareDistance = distToDefendPosition + ((angleFactor < 0.0f && ballDotMyFactor < 0.0f) ? bias : 0.0f);
			}
		}

		// Performance: implement class which implements IComparer reverse test
		m_fieldPlayers.Sort(m_fieldPlayersComparer);
		// The first DefendingPlayers entries are taken, which is one plus addDefenders. With
		// addDefenders = 1, the two best-ranked players defend.
		m_bestPositionedPlayers.AddRange(m_fieldPlayers.Take(DefendingPlayers));
	}

	// Helper
	public bool IsMemberOfTeam(Player player) {
		if (m_allFieldPlayers == null || m_benchedPlayers == null) {
			return false;
		}
		return m_allFieldPlayers.Contains(player) || m_benchedPlayers.Contains(player);
	}

	// This method is rather broad and pretty lame.. it just sets up a 90 degree cone looking into the direction
	// we want to play a pass, but the direction we play the pass is already broad.
	public Player FindPlayerInDirection(Player passer, Vector2 passDirection) {
		// Remember with which multiple the player is facing
		float direction = MathHelper.DetermineGameDirectionAngle(passDirection);
		Vector3 facingVector = MathHelper.AngleToVector(direction);

		// The cone half-angle is 67.5 degrees, measured from the snapped game direction rather
		// than from the raw pass vector.
		float angle = 90.0f * 0.75f; // 0.75f narrows the 90 degree cone a little. 

		List<Player> receiver = new List<Player>();

		foreach (Player player in m_fieldPlayers) {
			if (player == passer || !player.gameObject.activeSelf) {
				continue;
			}

			Vector3 deltaVector = player.Physics.Position - passer.Physics.Position;
			float angleToPlayer = Vector3.Angle(facingVector, deltaVector);

			if (angleToPlayer >= angle) {
				continue;
			}
			receiver.Add(player);
		}

		// A random player inside the cone is picked. Only when the cone is empty does the search
		// fall back to the closest-in-direction search.
		return receiver.Count > 0 ? receiver.RandomElement() :
			FindClosestPlayerInDirection(passer, (Vector3)passDirection);
	}

	// NOTE: this does not take into account if attacking to the left or right...
	public bool IsPlayerLoneAttacker(Player player) {
		foreach (var teamPlayer in FieldPlayers) {
			if (player == teamPlayer) {
				continue;
			}

			// We only support distinct left / right front formations..
			// diamonds will only examine the two playing wings, NOT the center!
			if (player.IsOnLeftSide && player.Physics.Position.y < teamPlayer.Physics.Position.y) {
				return false;
			}
			if (!player.IsOnLeftSide && player.Physics.Position.y > teamPlayer.Physics.Position.y) {
				return false;
			}
		}

		return true;
	}

	public Player FindClosestPlayerInDirection(Player passer, Vector3 passDirection, Player ignorePlayer = null) {
		float passAngle = Mathf.Atan2(passDirection.y, passDirection.x);

		// Remember with which multiple the player is facing
		float direction = MathHelper.DetermineGameDirectionAngle(passDirection);
		Vector3 facingVector = MathHelper.AngleToVector(direction);
		bool inDefenderDirection = false;

		float angle = 90.0f * 0.75f; // 0.75f narrows the 90 degree cone a little. 
		float halfAngle = MathHelper.DirectionStep * 0.5f;

		List<Player> leftPass = new List<Player>();
		List<Player> rightPass = new List<Player>();
		Player closestPlayer = null;
		float distance = 0.0f;

		foreach (Player player in m_fieldPlayers) {
			if (player == passer || player == ignorePlayer || !player.gameObject.activeSelf) {
				continue;
			}

			Vector3 deltaVector = player.Physics.Position - passer.Physics.Position;
			float angleToPlayer = Vector3.Angle(facingVector, deltaVector);

			// This compares absolute angles in radians, so mirrored directions above and below the
			// axis give the same delta.
			float deltaAngle = Mathf.Abs(Mathf.Atan2(deltaVector.y, deltaVector.x)) - Mathf.Abs(direction);
			if (angleToPlayer >= angle) {
				continue;
			}
			// Save players outside the pass cone to check for alternative closest players
			if (deltaAngle > halfAngle) {
				leftPass.Add(player);
				continue;
			} else if (deltaAngle < -halfAngle) {
				rightPass.Add(player);
				continue;
			}

			float tempDistance = deltaVector.magnitude;
			if (closestPlayer == null) {
				closestPlayer = player;
				distance = tempDistance;
			} else if (tempDistance < distance) {
				closestPlayer = player;
				distance = tempDistance;
			}
		}

		// The side of the snapped direction that the pass leans towards is searched first for a
		// fallback receiver.
		inDefenderDirection = (Mathf.Abs(passAngle) - Mathf.Abs(direction)) >= 0.0f ? true : false;
		if (closestPlayer == null) {
			CheckForAlternateClosestReceiver((inDefenderDirection) ? leftPass : rightPass, passer, ref closestPlayer);
			if (closestPlayer != null) {
				return closestPlayer;
			}
			CheckForAlternateClosestReceiver((!inDefenderDirection) ? leftPass : rightPass, passer, ref closestPlayer);
		}
		return closestPlayer;
	}

	private void CheckForAlternateClosestReceiver(List<Player> candidateList, Player passer, ref Player closestPlayer) {
		float distance = 0.0f;
		foreach (Player player in candidateList) {
			float tempDistance = (player.Physics.Position - passer.Physics.Position).magnitude;
			if (closestPlayer == null) {
				closestPlayer = player;
				distance = tempDistance;
			} else if (tempDistance < distance) {
				closestPlayer = player; ;
				distance = tempDistance;
			}
		}
	}

	public bool FindPass(Player passer, bool threatAhead, out Player target, bool isOnOpponentSide, int numCandidates = 1) {
		if (isOnOpponentSide && UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f && FormationPositionHelper.IsPositionWing(passer.DynamicInfo.CurrentPosition)) {
			// When the passer is on the opponents goal side, there is a 50% chance to play a pass behind them on open wings.
			// This kind of ball is well known in real soccer as a through ball. It poses a threat on any defense if the receiver
			// is fast enough. So lets try to create such balls!
			if (passer.IsOnLeftSide && passer.Physics.Position.y >= 75.0f ||
			    !passer.IsOnLeftSide && passer.Physics.Position.y <= 25.0f) {

				target = passer.Team.FindClosestPlayer(passer.IsOnLeftSide ? GameGlobals.Pitch.RightGoal.GoalLineCenterPoint :
					GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint, true, passer, true);

				// The through ball is dropped if the chosen runner would be offside.
				if (target != null && OffsideCheck.PositionRelativeToOffsideLineCheck(target) == false) {
					// Simulate the threat
					return true;
				}
			}
		}

		// Try to find a place to put the ball in depending on the position of the ball
		target = SupportSpotCalculator.DetermineBestPositionedPlayerForPass(passer, m_fieldPlayers, !isOnOpponentSide, threatAhead, numCandidates);
		return (target != null);
	}

	public bool IsShotSafe(Vector2 from, Vector2 to, float shotForce) {
		return IsPlaySafe(from, to, shotForce);
	}

	public bool IsPassSafe(Vector2 from, Vector2 to) {
		return IsPlaySafe(from, to, StatCalculationsHelper.CalculatePassForce(to, true));
	}

	private bool IsPlaySafe(Vector2 from, Vector2 to, float passForce) {
		var opponent = TeamManager.Instance.GetOpposingTeam(this);
		foreach (var opponentPlayer in opponent.AllFieldPlayers) {
			// A single opponent able to intercept makes the whole play unsafe, and the goalkeeper
			// is included in that check.
			if (IsPassSafeFromOpponent(from, to, opponentPlayer, passForce) == false) {
				return false;
			}
		}
		return true;
	}

	private bool IsPassSafeFromOpponent(Vector2 from, Vector2 to, Player opponent, float passForce) {
		if (opponent.IsDiving || opponent.FellOver) {
			return true;
		}
		Vector2 passVec = to - Ball.Instance.Position;
		Vector2 defenderVec = opponent.Physics.Position - Ball.Instance.Position;

		float passSourceLengthSqr = passVec.sqrMagnitude;
		float defenderSourceLengthSqr = defenderVec.sqrMagnitude;

		// If the defender is farther away from the passer than the actual pass,
		// then the pass is always safe.
		if (passSourceLengthSqr < defenderSourceLengthSqr) {
			return true;
		}

		// Threat for a ball that travels not that far - use geometry influenced simulation
		if (passSourceLengthSqr < GameSettings.Current.midLongPassDistanceSqr) {
			// Whenever we are close enough and the direction vectors are about
			// the same (i.e. defender is behind ball vector) we claim the pass is NOT safe
			float directionFactor = Vector2.Dot(passVec.normalized, defenderVec.normalized);

			return (directionFactor < 0.95f);
		}

		// Threat over medium and long distances, use timing based algorithms
		float passTimeToReach = Ball.Instance.TimeToCoverDistance(to, passForce, false);
		float oppoTimeToReach = opponent.Physics.TimeToCoverDistance(to);

		// For long passes the ball must arrive before the opponent with a 25% margin. For example,
		// an opponent needing 2s allows a ball time of up to 2.5s.
		return (passTimeToReach < oppoTimeToReach * 1.25f);
	}

	public Player FindPlayerByRealId(int id) {
		Player player = m_allFieldPlayers.Find(p => p.Info.realId == id);
		if (player != null) {
			return player;
		}
		return m_benchedPlayers.Find(p => p.Info.realId == id);
	}

	public Player FindPlayerById(int id) {
		Player player = m_allFieldPlayers.Find(p => p.Info.id == id);
		if (player != null) {
			return player;
		}
		return m_benchedPlayers.Find(p => p.Info.id == id);
	}

	// Returns a list of players, representing closest to farthest
	public List<Player> GetClosestPlayers(Player player) {
		List<KeyValuePair<Player, float>> orderedByDistPlayers = new List<KeyValuePair<Player, float>>();
		foreach (Player teamPlayer in m_fieldPlayers) {
			if (teamPlayer == player) {
				continue;
			}

			orderedByDistPlayers.Add(new KeyValuePair<Player, float>(teamPlayer, (teamPlayer.Physics.Position - player.Physics.Position).magnitude));
		}

		orderedByDistPlayers.Sort((x, y) => { return x.Value.CompareTo(y.Value); });
		List<Player> closestPlayers = new List<Player>();
		for (int i = 0; i < orderedByDistPlayers.Count; ++i) {
			closestPlayers.Add(orderedByDistPlayers[i].Key);
		}

		return closestPlayers;
	}

	public Player FindClosestPlayer(Vector2 point, bool ignorePlayerInPossession = false, Player ignorePlayer = null, bool useDesiredPosition = false, bool includeGoalKeeper = false) {
		List<Player> players = FindClosestPlayers(1, point, 1000.0f, ignorePlayerInPossession, ignorePlayer, useDesiredPosition, includeGoalKeeper);
		return players != null && players.Count > 0 ? players[0] : null;
	}

	// sorted player class to not alloc more dinamically allocated memory
	List<SortedPlayer> sortedPlayers = new List<SortedPlayer>(11); // Max 11 players per field

	List<Player> sortedPlayersResult = new List<Player>(11); // Max 11 players per field

	// Ignore max range being set > 1km
	public List<Player> FindClosestPlayers(int numPlayers, Vector2 point, float maxRange = 1000.0f, bool ignorePlayerInPossession = false, Player ignorePlayer = null, bool useDesiredPosition = false, bool includeGoalKeeper = false) {
		// The range is capped at 1000 so that it stays at or above the 1000000 sentinel once
		// squared. A larger range would let excluded players back in.
		if (maxRange > 1000.0f) {
			maxRange = 1000.0f;
		}

		List<Player> players = includeGoalKeeper ? m_allFieldPlayers : m_fieldPlayers;

		if (players == null) {
			return null;
		}

		Player playerInPossession = Ball.Instance.PlayerInPossession;
		// From here on maxRange holds the squared range, matching the sqrMagnitude distances.
		maxRange *= maxRange;

		// All players where we can't get the ball anyways just get a distance of maxRange
		for (int i = 0; i < players.Count; ++i) {
			// The pooled SortedPlayer entries are reused to avoid allocation. This relies on Awake
			// having filled the pool to its capacity of 11 and on players.Count not exceeding
			// that.
			var sortablePlayer = sortedPlayers[i];
			sortablePlayer.player = players[i];
			// Inactive, ignored or in-possession players get a squared distance of 1000000, which
			// equals the clamped maximum range of 1000 squared. The check below therefore always
			// drops them.
			sortablePlayer.distance = (!sortablePlayer.player.gameObjectCached.activeSelf || ignorePlayer == sortablePlayer.player || (ignorePlayerInPossession && playerInPossession == sortablePlayer.player)) ? 1000000.0f :
				(point - (useDesiredPosition ? sortablePlayer.player.Physics.CurrentDesiredPosition : sortablePlayer.player.Physics.Position)).sqrMagnitude;

			// The distance is squared, so it is compared against maxRange after maxRange has been
			// squared above.
			if (sortablePlayer.distance >= maxRange) {
				sortablePlayer.player = null;
			}
		}

		// Pool slots beyond the current player count may still hold players from an earlier,
		// larger call, so they are cleared before filtering.
		for (int i = players.Count; i < sortedPlayers.Count; ++i) {
			sortedPlayers[i].player = null;
		}		

		var tempList = sortedPlayers.Where(p => p.player != null).OrderBy(p => p.distance).ToList();

		sortedPlayersResult.Clear();
		int max = Mathf.Min(numPlayers, tempList.Count);
		for (int i = 0; i < max; ++i) {
			var ordered = tempList[i];
			if (ordered.player == null) {
				break;
			}

			sortedPlayersResult.Add(ordered.player);
		}

		// The shared result list is returned and is overwritten by the next call, so callers must
		// copy it if they keep it.
		return sortedPlayersResult;
	}

	public Player GetLastDefender() {
		Player lastDefender = null;
		foreach (Player player in m_fieldPlayers) {
			if (!player.gameObject.activeSelf) {
				continue;
			}
			if (lastDefender == null) {
				lastDefender = player;
			} else if (Mathf.Abs(GoalCenterPos.y - player.Physics.Position.y) < Mathf.Abs(GoalCenterPos.y - lastDefender.Physics.Position.y)) {
				lastDefender = player;
			}
		}
		return lastDefender;
	}

	// This method can find the closest player on the attacking squad, which is someone we can pass
	// the ball to.
	public Player FindClosestTeamMate(Player player) {
		return FindClosestPlayer(player.Physics.Position, false, player);
	}

	// Check if we need to update the offside line
	public void UpdateOffsideLine() {
		if (GameGlobals.OffsideCheck != null) {
			float tempOffsideLine;
			if (GameGlobals.OffsideCheck.GetOffsideLine(this, out tempOffsideLine)) {
				// The offside line is never behind the ball. The maximum or minimum is chosen
				// according to the side the team plays from.
				OffsideLine = IsLeftSide ? Mathf.Max(tempOffsideLine, Ball.Instance.Position.y) : Mathf.Min(tempOffsideLine, Ball.Instance.Position.y);
			}
		} else if (TeamManager.HasInstance) {
			// Without an offside check, the line sits at the opponent's goal line, which
			// effectively disables offside.
			OffsideLine = TeamManager.Instance.GetOpposingTeam(this).GoalCenterPos.y;
		}
	}

	public bool HasPlayersReachedPositions(bool includeGoalKeeper) {
		List<Player> players = includeGoalKeeper ? m_allFieldPlayers : m_fieldPlayers;

		foreach (Player player in players) {
			if (player.Physics.HasReachedPosition() == false) {
				return false;
			}
		}
		return true;
	}

	// Stat generators for the team level
	public int GetModifiedPassing(int passingStat) {
		// Modified stats are clamped between 1 and SkillMax. For example, a stat of 8 with a
		// modifier of -10 gives 1.
		return Mathf.Clamp(Mathf.RoundToInt(passingStat + m_info.skillModifier), 1, GameGlobals.SkillMax);
	}

	public int GetModifiedShooting(int shootingStat) {
		return Mathf.Clamp(Mathf.RoundToInt(shootingStat + m_info.skillModifier), 1, GameGlobals.SkillMax);
	}

	public int GetModifiedTechnique(int techniqueStat) {
		return Mathf.Clamp(Mathf.RoundToInt(techniqueStat + m_info.skillModifier), 1, GameGlobals.SkillMax);
	}

	public int GetModifiedTackling(int tacklingStat) {
		return Mathf.Clamp(Mathf.RoundToInt(tacklingStat + m_info.skillModifier), 1, GameGlobals.SkillMax);
	}

	public int GetModifiedStrength(int strengthStat) {
		return Mathf.Clamp(Mathf.RoundToInt(strengthStat + m_info.skillModifier), 1, GameGlobals.SkillMax);
	}

	public int GetModifiedSpeed(int speedStat) {
		return Mathf.Clamp(Mathf.RoundToInt(speedStat + m_info.skillModifier), 1, GameGlobals.SkillMax);
	}

	public int GetModifiedHeading(int stat) {
		return Mathf.Clamp(stat + m_info.skillModifier, 1, GameGlobals.SkillMax);
	}

	public int GetModifiedMentality(int stat) {
		return Mathf.Clamp(stat + m_info.skillModifier, 1, GameGlobals.SkillMax);
	}

	public int GetModifiedStamina(int stat) {
		return Mathf.Clamp(stat + m_info.skillModifier, 1, GameGlobals.SkillMax);
	}

	// General setters 
	public void SetIsOffense(bool isOffense) {
		m_isOffense = isOffense;
		if (isOffense) {
			UpdateOffsideLine();

			// When we claim offense, allow AI again to use you for defense. Reset Defender and pressure target only if another player is intercepting (when ball is in the air)
			if (Defender != null && !Ball.Instance.InAir) {
				Defender = null;
				DefenderPressureTarget = null;
			}
		}
	}

	public void ClearBestPositionedPlayers() {
		if (m_bestPositionedPlayers != null) {
			m_bestPositionedPlayers.Clear();
		}
	}

	public void SetReceiver(Player receiver, Vector2? passDestination = null, Vector2? passSource = null, bool isPassToPoint = false) {
		Receiver = receiver;

		PassToPointActive = isPassToPoint;
		PassDestination = passDestination;
		PassSource = passSource;
		if (passSource.HasValue && passDestination.HasValue) {
			// The squared length is cached because Update compares against it every frame.
			PassLengthSqr = (passSource.Value - passDestination.Value).sqrMagnitude;
		} else {
			PassLengthSqr = null;
		}

		if (isPassToPoint) {
			// It does not make sense to "skip" ball repositioning for the first half of the distance. If we
			// apply a less random flight, we may safely skip that much more. So adjust length to skip a 
			// value..
			m_passToPointSkipSqrMagnitude = passDestination.HasValue ?
				(passDestination.Value - Ball.Instance.Position).sqrMagnitude * 0.5f : 0.0f;

			// Send analytics ?
			if (receiver.IsPCPlayer && EventPCPassToPointRequested != null) {
				// This dereferences receiver and passDestination, so a pass to point requires both
				// to be non-null.
				EventPCPassToPointRequested(receiver, passDestination.Value);
			}
		}
	}

	public void InitiateOneTwoPass(Player initialPasser, Player receiver) {
		OneTwoPasser = initialPasser;
		OneTwoReceiver = receiver;

		// Send analytics ?
		if (EventOneTwoRunStart != null && IsPlayerControlled) {
			EventOneTwoRunStart(OneTwoPasser);
		}
		// Execute running. Position element should absorb user feedback
		OneTwoPasser.DoOneTwoRun();
	}

	public void ClearOneTwo() {
		// Send analytics ?
		if (OneTwoPasser != null && EventOneTwoRunEnd != null && IsPlayerControlled) {
			EventOneTwoRunEnd(OneTwoPasser);
		}

		OneTwoPasser = OneTwoReceiver = null;
	}

	public void SetForbiddenArea(Rect? forbiddenArea = null) {
		foreach (Player receiver in m_fieldPlayers) {
			receiver.Physics.SetForbiddenArea(forbiddenArea);
		}
	}

	public void SubstitutePlayer(Player fieldPlayer, Player benchedPlayer, bool silent = false) {
		if (!fieldPlayer.IsGoalKeeper && !m_fieldPlayers.Contains(fieldPlayer)) {
			Debug.LogError("Team.SubstitutePlayer - List of field players does not contain " + fieldPlayer.PlayerName);
			return;
		}
		if (!m_benchedPlayers.Contains(benchedPlayer)) {
			Debug.LogError("Team.SubstitutePlayer - List of benched players does not contain " + benchedPlayer.PlayerName);
			return;
		}

		int fieldPlayerIndex = m_fieldPlayers.IndexOf(fieldPlayer);
		int allFieldPlayerIndex = m_allFieldPlayers.IndexOf(fieldPlayer);
		int benchedPlayerIndex = m_benchedPlayers.IndexOf(benchedPlayer);

		benchedPlayer.PitchIndex = fieldPlayer.PitchIndex;
		benchedPlayer.DynamicInfo.CurrentPosition = fieldPlayer.DynamicInfo.CurrentPosition;

		fieldPlayer.PitchIndex = EPitchIndex.Benched;
		fieldPlayer.DynamicInfo.CurrentPosition = EFormationPosition.Benched;
		fieldPlayer.DynamicInfo.BenchedIndex = benchedPlayer.DynamicInfo.BenchedIndex;

		// int.MaxValue marks the incoming player as no longer holding a bench slot. The outgoing
		// player inherits that player's slot.
		benchedPlayer.DynamicInfo.BenchedIndex = int.MaxValue;

		fieldPlayer.BenchPlayer();
		benchedPlayer.UnbenchPlayer(!silent);

		// A goalkeeper is not held in m_fieldPlayers, so the index is -1 and the goalkeeper
		// reference is swapped instead.
		if (fieldPlayerIndex != -1) {
			m_fieldPlayers[fieldPlayerIndex] = benchedPlayer;
		} else {
			if (benchedPlayer.IsGoalKeeper) {
				SetGoalKeeper(benchedPlayer);
			}
		}
		// The replacement keeps the same list indices, so the lists stay sorted by the original
		// order rather than being re-sorted by shirt number.
		m_allFieldPlayers[allFieldPlayerIndex] = benchedPlayer;
		m_benchedPlayers[benchedPlayerIndex] = fieldPlayer;

		if (!silent) {
			benchedPlayer.Physics.SetDesiredPosition(fieldPlayer.Physics.CurrentDesiredPosition);
		}

		// Per default, subbed players neither play a positive nor a negative match due to role alterations. Hence
		// we must add this substitution to the records in the player's dynamic info so that it shows up on his Professional
		// Statistics.
		if (benchedPlayer.DynamicInfo.Records != null) {
			benchedPlayer.DynamicInfo.Records.IncrementMatchesPlayed();
		}
	}
	#region - context -
	/// <summary>
	/// Resets all players with the exception of the one provided,
	/// free to use. Note it could be that the team in possession get reset too:
	/// That is because this method is called by the team that gains possession.
	/// </summary>
	/// <param name="exludePlayer">Exlude this player.</param>
	public void ResetPlayerStates(Player exludePlayer = null) {
		try {
			if (m_allFieldPlayers == null) {
				return;
			}

			foreach (Player player in m_allFieldPlayers) {
				if (player != null && player != exludePlayer) {
					player.ResetActionState();
				}
			}
		} catch (Exception ex) {
			Debug.LogException(ex);
		}
	}
	#endregion
	#region - private classes -
	private void OnSequenceActivate(ESequenceType type) {
		ResetPlayerStates(null);
	}

	private void OnBallPossessionChanged(Player playerInPossession, Player previousPlayerInPossession) {
		// Only a change of possession to the other team resets both teams' action states and
		// cancels the opponent's one-two.
		if (TeamManager.HasInstance && playerInPossession != null && playerInPossession.Team != this) {
			// Clear old override flags for the new team!
			playerInPossession.Team.ResetPlayerStates(playerInPossession);

			// Get other team and clear them from possibly locked chase boolean flags
			Team opposingTeam = TeamManager.Instance.GetOpposingTeam(playerInPossession.Team);
			opposingTeam.ResetPlayerStates();
			opposingTeam.ClearOneTwo();

			if (!playerInPossession.IsPCPlayer) {
				PlayerController.Instance.ClearSpecialAction(true);
			}
		}
	}

	private void OnBallOut(BallOut.EBallOutType type) {
		ResetPlayerStates();
	}

	private void OnFoul(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 position) {
		if (penalizedPlayer.Team != this) {
			return; // only one team gets penalized
		}

		// Red Card?
		if (cardType == FoulCheck.ECardType.RedCard && !FormationPositionHelper.IsPositionAttacking(penalizedPlayer.DynamicInfo.CurrentPosition)) {
			DoFormationPlayerReplacement(penalizedPlayer);
		}
	}

	private void DoFormationPlayerReplacement(Player playerToReplace) {
		Player newPlayer = null;
		// A removed defender is covered by the first midfielder found, or by an attacker if there
		// is none. A removed midfielder is covered by an attacker.
		if (FormationPositionHelper.IsPositionDefending(playerToReplace.DynamicInfo.CurrentPosition)) {
			newPlayer = playerToReplace.Team.FieldPlayers.Find(p => FormationPositionHelper.IsPositionMidfield(p.DynamicInfo.CurrentPosition));
			if (newPlayer == null) {
				newPlayer = playerToReplace.Team.FieldPlayers.Find(p => FormationPositionHelper.IsPositionAttacking(p.DynamicInfo.CurrentPosition));
			}
		} else if (FormationPositionHelper.IsPositionMidfield(playerToReplace.DynamicInfo.CurrentPosition)) {
			newPlayer = playerToReplace.Team.FieldPlayers.Find(p => FormationPositionHelper.IsPositionAttacking(p.DynamicInfo.CurrentPosition));
		}
		if (newPlayer != null) {
			// The replacement is applied to the moved player first, so the chain cascades from
			// defence through midfield to attack before positions are copied.
			DoFormationPlayerReplacement(newPlayer);
			newPlayer.DynamicInfo.CurrentPosition = playerToReplace.DynamicInfo.CurrentPosition;
			newPlayer.PitchIndex = playerToReplace.PitchIndex;
			newPlayer.gameObject.name = newPlayer.ToString();
		}
	}
	#endregion

	public void ClearReceivers() {
		SetReceiver(null);

		// Clear pass data
		try {
			if (m_allFieldPlayers == null) {
				return;
			}

			foreach (Player player in m_allFieldPlayers) {
				player.PassReceiver = null;
			}
		} catch (Exception ex) {
			Debug.LogException(ex);
		}
	}
}
