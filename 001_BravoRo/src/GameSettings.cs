/*
 * Loads named game-tuning profiles into a dictionary keyed by each profile's name. LoadSettings
 * loads them from the local database, and the coroutine loads them from a remote request with a
 * local fallback. Each loaded Settings object passes through LoadDone, which turns its
 * comma-separated text fields into sorted lists, a dictionary and a squared distance, and the
 * Settings lookup methods read those. The static Current points at the "default" profile after a
 * load, or at an empty placeholder created in Awake before that. LoadSettings must store the
 * completion callback before a loader runs, because the database and remote loaders both finish by
 * calling it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Velverix.Utilities;
using Velverix.Utilities.MiniJSON;

public class GameSettings : MonoBehaviour
{
	/// <summary>
	/// One zoom preset parsed from a "key=value" entry such as "near=1.5". The value is read with
	/// the invariant culture, so a dot is the decimal separator whatever the device locale.
	/// </summary>
	[System.Serializable]
	public class CameraZoom
	{
		public string key = string.Empty;
		public float zoom;

		public CameraZoom(string dataRow)
		{
			var split = dataRow.Split('=');
			key = split[0];
			zoom = (float)Convert.ToDouble(split[1], System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// One energy threshold parsed from "percent=change" or "percent=min-max". For "30=5-10",
	/// percentage becomes 0.3 and change is rolled once with Random.Range(5, 10), which gives 5 to
	/// 9 because the integer upper bound is exclusive. The rolled value then stays fixed for the
	/// life of this object.
	/// </summary>
	[System.Serializable]
	public class EnergyChange
	{
		public float percentage = 0.0f;
		public int change = 0;

		public EnergyChange() { }
		public EnergyChange(string dataRow)
		{
			var split = dataRow.Split('=');
			var changesplit = split[1].Split('-');

			percentage = Convert.ToInt32(split[0]) / 100.0f;
			change = (changesplit.Length > 1) ? UnityEngine.Random.Range(Convert.ToInt32(changesplit[0]), Convert.ToInt32(changesplit[1])) :
				Convert.ToInt32(changesplit[0]);
		}
	}

	/// <summary>
	/// Energy incident parsed from "percent=[risk][rolls][length]", where each bracket holds one
	/// value or "min-max". For "50=[10-20][2-3][5-8]", splitting on ']' gives four parts, and the
	/// last one is empty and matches no branch. The result is percentage 0.5, risk 10 to 20,
	/// numRolls from Random.Range(2, 3) (which is always 2), and length 5 to 8.
	/// </summary>
	[System.Serializable]
	public class EnergyIncident
	{
		public float percentage = 0.0f;
		public int numRolls = 0;
		public int riskMin = 0;
		public int riskMax = 0;
		public int lengthMin = 0;
		public int lengthMax = 0;

		public EnergyIncident() { }
		public EnergyIncident(string dataRow)
		{
			var split = dataRow.Split('=');
			var incidentSplit = split[1].Split(']');

			percentage = Convert.ToInt32(split[0]) / 100.0f;

			for (int i = 0; i < incidentSplit.Length; ++i)
			{
				// Removing "[" leaves only this bracket's number or range, which is then split on
				// '-'.
				var data = incidentSplit[i].Replace("[", string.Empty).Split('-');

				if (i == 0)
				{
					if (data.Length > 1)
					{
						riskMin = Convert.ToInt32(data[0]);
						riskMax = Convert.ToInt32(data[1]);
					}
					else
					{
						// A single risk value is taken as the upper bound with a minimum of 0,
						// while a single length value below sets both length bounds.
						riskMin = 0;
						riskMax = Convert.ToInt32(data[0]);
					}
				}
				else if (i == 1)
				{
					// Rolled once at parse time, like EnergyChange.change, with an exclusive upper
					// bound.
					numRolls = (data.Length > 1) ? UnityEngine.Random.Range(Convert.ToInt32(data[0]), Convert.ToInt32(data[1])) :
					Convert.ToInt32(data[0]);
				}
				else if (i == 2)
				{
					if (data.Length > 1)
					{
						lengthMin = Convert.ToInt32(data[0]);
						lengthMax = Convert.ToInt32(data[1]);
					}
					else
					{
						lengthMin = lengthMax = Convert.ToInt32(data[0]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a player level to a number of support runs, parsed from "level=runs", so "5=2" means
	/// two runs from level 5.
	/// </summary>
	[System.Serializable]
	public class SupportRunLevelMapping
	{
		public int level = 0;
		public int numRuns = 0;

		public SupportRunLevelMapping() { }
		public SupportRunLevelMapping(string dataRow)
		{
			var split = dataRow.Split('=');

			level = Convert.ToInt32(split[0]);
			numRuns = Convert.ToInt32(split[1]);
		}
	}

	/// <summary>
	/// Fields without DataFiller.Ignore are filled from each data row. Fields marked Ignore are
	/// derived in LoadDone or are runtime state.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		/// <summary>
		/// False for the Awake placeholder and for any profile that has not passed through
		/// LoadDone, since LoadDone is what creates cameraZoom.
		/// </summary>
		[DataFiller.Ignore]
		public bool IsValid { get { return cameraZoom != null; } }

		public int id { get; set; }
		public string name { get; set; }
		public int playerStats { get; set; }
		public int aiStats { get; set; }

		public float gameTimeScale { get; set; }

		public float playerFriction { get; set; }
		public float maxShootForce { get; set; }
		public float minShootRange { get; set; }
		public float maxShootRange { get; set; }
		public float shootRangeDuringHeadingScale { get; set; }
		public float minCurveAngleLimit { get; set; }
		public float maxShotCurveAngleLimit { get; set; }
		public float curveAngleDuringHeadingScale { get; set; }
		public float spinBoost { get; set; }

		public float maxPassForce { get; set; }
		public float extraPassForceFactor { get; set; }
		public float maxThrowinDistance { get; set; }
		public float maxHeadingDistance { get; set; }
		public float midLongPassDistance { get; set; }
		public float wallHeightBoost { get; set; }
		/// <summary>
		/// Computed in LoadDone as midLongPassDistance squared, so 20 becomes 400.
		/// </summary>
		[DataFiller.Ignore]
		public float midLongPassDistanceSqr { get; set; }
		public float longPassDistance { get; set; }
		public float longPassHeight { get; set; }

		public float minMoveSpeed { get; set; }
		public float maxMoveSpeed { get; set; }
		public float gkMoveSpeedScale { get; set; }
		public float dribblingSlowdown { get; set; }
		public float dribblingForceScale { get; set; }

		public float minNudgeForce { get; set; }
		public float maxNudgeForce { get; set; }

		public float minSlideForce { get; set; }
		public float maxSlideForce { get; set; }

		public int minSwipeSpeed { get; set; }
		public int maxSwipeSpeed { get; set; }

		public float minNeutralSelectPlayerRange { get; set; }

		public float shootForceNoise { get; set; }
		public float shootAngleNoise { get; set; }
		public float shootPenaltyForceNoise { get; set; }
		public float shootPenaltyAngleNoise { get; set; }
		public float aiShootNoiseFactor { get; set; }

		public float passForceNoise { get; set; }
		public float passAngleNoise { get; set; }
		public float passLongLengthMin { get; set; }
		public float passLongLengthMax { get; set; }
		public float passLongNoiseFactorMin { get; set; }
		public float passLongNoiseFactorMax { get; set; }
		public float aiPassNoiseFactor { get; set; }

		public float gkTendGoalPatrolWidthMax { get; set; }
		public float gkTendGoalPatrolDepthMin { get; set; }
		public float gkTendGoalPatrolDepthMax { get; set; }

		public float goalKickMinRange { get; set; }
		public float goalKickMaxRange { get; set; }
		public float goalKickHeightScale { get; set; }

		public float bounceThresholdPlayerMin { get; set; }
		public float bounceThresholdPlayerMax { get; set; }
		public float bounceThresholdGKMin { get; set; }
		public float bounceThresholdGKMax { get; set; }
		public float bounceDampeningPlayer { get; set; }
		public float bounceDampeningGK { get; set; }
		public int bounceGKAngleMin { get; set; }
		public int bounceGKAngleMax { get; set; }
		public float bounceGKBounceUpChance { get; set; }

		public float shadowDistScale { get; set; }

		public float longTapTime { get; set; }

		public float aiAdvancedPassMinDistance { get; set; }
		public float aiAdvancedPassMaxDistance { get; set; }
		public float aiPassToPointChance { get; set; }
		public float aiOneTwoPassChance { get; set; }
		public float aiZoneRadius { get; set; }
		public float aiPlayerZoneRadius { get; set; }
		public int aiZoneMaxDefenders { get; set; }
		public int aiPlayerZoneMaxDefenders { get; set; }
		public int aiDefensePassCandidates { get; set; }
		public int aiMidfieldPassCandidates { get; set; }
		public int aiOffensePassCandidates { get; set; }
		public float aiBestCandidateChance { get; set; }
		public float aiNoThreatPassFactor { get; set; }
		public float aiBigPassMinLength { get; set; }
		public float aiBigPassIgnoreChance { get; set; }
		public float aiInstantDecisionChanceMin { get; set; }
		public float aiInstantDecisionChanceMax { get; set; }
		public float aiDecisionIntervalMin { get; set; }
		public float aiDecisionIntervalMax { get; set; }

		public string seasonSkillModifier { get; set; }
		/// <summary>
		/// One integer per season round, parsed from seasonSkillModifier, so "0,1,-2" becomes [0,
		/// 1, -2].
		/// </summary>
		[DataFiller.Ignore]
		public List<int> seasonSkillModifierList { get; set; }

		public float slideTackleInjuryRisk { get; set; }

		public float aiSlideTackleChanceOverride { get; set; }

		public int simulatorBaseRollValue { get; set; }
		public int simulatorGoalChanceMin { get; set; }
		public int simulatorGoalChanceMax { get; set; }
		public int simulatorInstantWinDiff { get; set; }
		public float simulatorInstantWinPercentage { get; set; }
		public int simulatorOffenseGoalBonus { get; set; }
		public int simulatorDrawRollSkillDiffMax { get; set; }
		public float simulatorDrawRollPercentage { get; set; }

		[DataFiller.Ignore]
		public List<CameraZoom> cameraZoom { get; set; }
		/// <summary>
		/// Mirrors the "camera_zoom_index" PlayerPrefs value and is refreshed by each GetCameraZoom
		/// call made without an override.
		/// </summary>
		[DataFiller.Ignore]
		public int cameraSelectedZoomIndex { get; set; }

		public string cameraZoomData { get; set; }
		public float cameraBallFocusZoomScale { get; set; }
		public float cameraShotOnGoalZoomScale { get; set; }
		public float cameraPenaltyZoomScale { get; set; }
		public float cameraGoalCelebrationZoomScale { get; set; }
		public float cameraPhoneZoomScale { get; set; }
		public float cameraZoomSpeed { get; set; }
		public float cameraSmoothSpeed { get; set; }
		public float cameraMaxDistanceToAction { get; set; }

		public string energyPercentData { get; set; }
		public string energyIncidentData { get; set; }
		public float energyGameLossScaleLevelMin { get; set; }
		public float energyGameLossScaleLevelMax { get; set; }
		[DataFiller.Ignore]
		public List<EnergyChange> energyChanges { get; set; }
		[DataFiller.Ignore]
		public List<EnergyIncident> energyIncidents { get; set; }

		public float diveOntoBallMinRange { get; set; }
		public float diveOntoBallMaxRange { get; set; }
		public float diveOntoBallMinSpeedFactor { get; set; }
		public float diveOntoBallMaxSpeedFactor { get; set; }
		public float diveMinRange { get; set; }
		public float diveMaxRange { get; set; }
		public float diveMinSpeedFactor { get; set; }
		public float diveMaxSpeedFactor { get; set; }
		public float diveRadiusMin { get; set; }
		public float diveRadiusMax { get; set; }
		public float diveHeightNoiseMin { get; set; }
		public float diveHeightNoiseMax { get; set; }
		public float diveStayTimeMin { get; set; }
		public float diveStayTimeMax { get; set; }

		/// <summary>
		/// Runtime switch that is not loaded from data. While it is true, human shots take the
		/// penalty noise values.
		/// </summary>
		[DataFiller.Ignore]
		public bool usePenaltyNoise = false;

		public bool displayFormationCircles { get; set; }

		public float frontYellowCardChance { get; set; }
		public float sideFrontYellowCardChance { get; set; }
		public float sideBackYellowCardChance { get; set; }
		public float redCardChance { get; set; }

		public int incidentCooldown { get; set; }
		public int maxIncidents { get; set; }
		public int incidentChance { get; set; }
		public int lowMoney { get; set; }
		public int lowEnergyPercentage { get; set; }
		public int noPlayersBoughtTime { get; set; }
		public int noCoachBoughtTime { get; set; }
		public int badLosingStreak { get; set; }

		/// <summary>
		/// Sorted ascending by level in LoadDone, and GetNumSupportSlots depends on that order.
		/// </summary>
		[DataFiller.Ignore]
		public List<SupportRunLevelMapping> supportRunLevelMappings { get; set; }
		public string supportRunLevelRuns { get; set; }

		public float supportRunInitialDelay { get; set; }
		public float supportRunSkillRollMin { get; set; }
		public float supportRunSlotCooldown { get; set; }
		public float supportRunMinDistanceToRunners { get; set; }
		public float supportRunSlotUpdateInterval { get; set; }
		public float supportRunMaxScanDistanceForward { get; set; }
		public float supportRunMaxScanDistanceBackward { get; set; }
		public float supportRunMinRunnerDistance { get; set; }
		public float supportRunMaxRunnerDistance { get; set; }
		public float supportRunMaxTargetOffset { get; set; }

		public float supportRunDirectionAngleDefault { get; set; }
		public string supportRunDirectionAngles { get; set; }
		/// <summary>
		/// Built from supportRunDirectionAngles. A position missing here falls back to
		/// supportRunDirectionAngleDefault.
		/// </summary>
		[DataFiller.Ignore]
		public Dictionary<EFormationPosition, float> supportRunAngles { get; set; }

		public int levelUpBase { get; set; }
		public int levelUpAdd { get; set; }
		public bool levelUpIsExponential { get; set; }

		public int ageingStartLoseStats { get; set; }
		public int ageingRetireMin { get; set; }
		public int ageingRetireMax { get; set; }
		public float ageingRetireRisk { get; set; }
		public int ageingRetireMaxPlayers { get; set; }

		public int ageingStartGainStats { get; set; }
		public int ageingEndGainStats { get; set; }
		public int ageingGainMinGames { get; set; }
		public int ageingGainMaxPlayers { get; set; }

		public string twitterConsumerKey { get; set; }
		public string twitterConsumerSecret { get; set; }
		public string facebookPageURL { get; set; }
		public string androidAppPageID { get; set; }
		public string androidPublicShopKey { get; set; }
		public string itunesAppID { get; set; }

		public int reviewPromtLaunchCount { get; set; }
		public int reviewPromtHoursInbetween { get; set; }
		public string reviewPromtTitle { get; set; }
		public string reviewPromtMessage { get; set; }
		public bool reviewPromtShowInstant { get; set; }


		public float watchAdShopPercentage { get; set; }
		public float watchAdNewsPercentage { get; set; }
		
		/*
		 * Returns change integer based on given percentage value
		 * */
		public int GetEnergyBasedChange(float percentage)
		{
			// LoadDone sorts energyChanges ascending by percentage, so the loop returns the change
			// of the lowest threshold at or above the input. With 0.2→-3, 0.5→-1 and 1.0→0, an
			// input of 0.35 gives -1, and an input above 1.0 gives 0.
			if (energyChanges == null)
				return 0;

			foreach (EnergyChange e in energyChanges)
			{
				if (percentage <= e.percentage)
				{
					return e.change;
				}
			}

			return 0;
		}

		/*
		 * Returns percentage where none exhertion starts
		 * */
		public float GetFirstEnergyChangePercentage()
		{
			if (energyChanges == null || energyChanges.Count == 0)
				return 0f;

			// Walks the sorted thresholds and stops at the first one whose change is 0, returning
			// the highest threshold before it. With 0.2→-3, 0.5→-1 and 1.0→0 this returns 0.5. If
			// the first entry already has change 0, it returns 0.
			float returnVal = 0f;
			foreach (EnergyChange e in energyChanges)
			{
				if (e.change == 0)
					break;

				if (returnVal <= e.percentage)
				{
					returnVal = e.percentage;
				}
			}

			return returnVal;
		}

		/*
		 * Returns EnergyIncident based on percentage given.
		 * */
		public EnergyIncident GetEnergyBasedIncident(float percentage)
		{
			if (energyIncidents == null)
				return null;

			// Same ascending lookup as GetEnergyBasedChange, returning null when the percentage is
			// above every threshold.
			foreach (EnergyIncident e in energyIncidents)
			{
				if (percentage <= e.percentage)
				{
					return e;
				}
			}

			return null;
		}

		/*
		 * If round number is out of range, return 0.
		 * */
		public int GetSkillModifierForRound(int roundNumber)
		{
			// The round number is used directly as the list index, and rounds past the end of the
			// list get no modifier.
			if (roundNumber >= seasonSkillModifierList.Count)
				return 0;

			return seasonSkillModifierList[roundNumber];
		}

		public int GetNumSupportSlots(int level)
		{
			if (supportRunLevelMappings == null)
				return 1;

			// Returns the runs of the last mapping whose level is at or below the given level.
			// With mappings 1=1, 5=2 and 10=3: level 7 gives 2, level 12 gives 3, and level 0 is
			// below every mapping so it gets the first mapping's 1. An empty or missing list gives
			// 1.
			SupportRunLevelMapping lastMapping = null;
			foreach (SupportRunLevelMapping map in supportRunLevelMappings)
			{
				if (level < map.level)
				{
					if (lastMapping != null)
						return lastMapping.numRuns;

					return map.numRuns;
				}

				lastMapping = map;
			}

			
			if (lastMapping != null)
				return lastMapping.numRuns;

			return 1;
		}

		public CameraZoom GetCameraZoom(int overrideIndex = -1)
		{
			// A valid override returns directly without reading or writing PlayerPrefs. An
			// out-of-range override is logged and then falls through to the saved selection.
			if (overrideIndex > -1)
			{
				if (overrideIndex >= cameraZoom.Count)
					Debug.LogError("Invalid index!");
				else
					return cameraZoom[overrideIndex];
			}

			// The saved index defaults to 1 when the key has never been written.
			cameraSelectedZoomIndex = PlayerPrefs.GetInt("camera_zoom_index", 1);
			// An out-of-range saved index is reset to 0 and written back, so later calls read 0.
			if (cameraSelectedZoomIndex < 0 || cameraSelectedZoomIndex >= cameraZoom.Count)
				SetSelectedCameraZoom(0);

			return cameraZoom[cameraSelectedZoomIndex];
		}

		/// <summary>
		/// Updates the field and the PlayerPrefs key together, without checking the index against
		/// cameraZoom.
		/// </summary>
		public void SetSelectedCameraZoom(int index)
		{
			cameraSelectedZoomIndex = index;
			PlayerPrefs.SetInt("camera_zoom_index", index);
		}

		public float GetSupportRunAngle(EFormationPosition pos)
		{
			// Looks up a per-position angle and otherwise falls back to the configured default.
			if (supportRunAngles.ContainsKey(pos))
				return supportRunAngles[pos];

			return supportRunDirectionAngleDefault;
		}

		public float GetShootForceNoise(bool ai)
		{
			// Human shots in penalty mode use the penalty noise unscaled. AI shots always use the
			// normal noise times aiShootNoiseFactor, so 0.1 with a factor of 2 gives 0.2.
			if (!ai && usePenaltyNoise)
				return shootPenaltyForceNoise;
			
			return shootForceNoise * (ai ? aiShootNoiseFactor : 1f);
		}

		public float GetShootAngleNoise(bool ai)
		{
			// Same rule as GetShootForceNoise, applied to angle noise.
			if (!ai && usePenaltyNoise)
				return shootPenaltyAngleNoise;
			
			return shootAngleNoise * (ai ? aiShootNoiseFactor : 1f);
		}
	}

	/// <summary>
	/// Shared by all code that reads GameSettings.Current. Each successful loader reassigns it to
	/// the "default" profile, and it is null if that name is missing.
	/// </summary>
	public static Settings Current { get; private set; }

	/// <summary>
	/// Completion callback stored by LoadSettings and later called by LoadFromDB or the remote
	/// coroutine. Its second argument is true when data came from the local database.
	/// </summary>
	System.Action<bool, bool> m_onDone;

	public bool m_downloadSettings = true;

	/// <summary>
	/// Loaded profiles keyed by Settings.name. Names must be unique within one load, because
	/// Dictionary.Add throws on a duplicate key.
	/// </summary>
	Dictionary<string, Settings> m_settings = new Dictionary<string, Settings>();
	
	private void Awake()
	{
		// Only creates the placeholder when no profile is current yet, so an earlier assignment is
		// never replaced.
		if (Current == null)
		{
			Current = new Settings(); // Don't crash if settings are missing
		}
	}
	
	/// <summary>
	/// Derives every DataFiller.Ignore field from the raw strings of one profile. Each sub-list is
	/// parsed entry by entry, and an entry that fails is logged and skipped without stopping the
	/// rest.
	/// </summary>
	void LoadDone(Settings settings)
	{
		settings.midLongPassDistanceSqr = settings.midLongPassDistance * settings.midLongPassDistance;

		// Season skill modifier
		// ################################
		var season_split = settings.seasonSkillModifier.Split(',');
		// Split always returns at least one element, so this list is always rebuilt. A skipped
		// entry moves every later round down by one index.
		if (season_split.Length > 0)
		{
			settings.seasonSkillModifierList = new List<int>();
			foreach (string s in season_split)
			{
				try
				{
					int val = Convert.ToInt32(s);
					settings.seasonSkillModifierList.Add(val);
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to parse skill modifier! Error: " + ex.Message);
				}
			}
		}

		// Energy data
		// ################################
		var energy_split = settings.energyPercentData.Split(',');
		if (energy_split.Length > 0)
		{
			settings.energyChanges = new List<EnergyChange>();
			foreach (string s in energy_split)
			{
				try
				{
					settings.energyChanges.Add(new EnergyChange(s));
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to create EnergyChange data! Error: " + ex.Message);
				}
			}
			// The ascending order is required by GetEnergyBasedChange and
			// GetFirstEnergyChangePercentage.
			settings.energyChanges.Sort((EnergyChange e1, EnergyChange e2) => { return e1.percentage.CompareTo(e2.percentage); });
		}

		energy_split = settings.energyIncidentData.Split(',');
		if (energy_split.Length > 0)
		{
			settings.energyIncidents = new List<EnergyIncident>();
			foreach (string s in energy_split)
			{
				try
				{
					settings.energyIncidents.Add(new EnergyIncident(s));
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to create EnergyIncident data! Error: " + ex.Message);
				}
			}
			// The ascending order is required by GetEnergyBasedIncident.
			settings.energyIncidents.Sort((EnergyIncident e1, EnergyIncident e2) => { return e1.percentage.CompareTo(e2.percentage); });
		}

		// Support
		// ################################
		var support_split = settings.supportRunLevelRuns.Split(',');
		if (support_split.Length > 0)
		{
			settings.supportRunLevelMappings = new List<SupportRunLevelMapping>();
			foreach (string s in support_split)
			{
				try
				{
					settings.supportRunLevelMappings.Add(new SupportRunLevelMapping(s));
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to create SupportRunLevelMapping data! Error: " + ex.Message);
				}
			}
			// The ascending order by level is required by GetNumSupportSlots.
			settings.supportRunLevelMappings.Sort((SupportRunLevelMapping s1, SupportRunLevelMapping s2) => { return s1.level.CompareTo(s2.level); });
		}

		support_split = settings.supportRunDirectionAngles.Split(',');
		if (support_split.Length > 0)
		{
			settings.supportRunAngles = new Dictionary<EFormationPosition, float>();
			foreach (string s in support_split)
			{
				try
				{
					// Each entry is "position=angle", where the position must match an
					// EFormationPosition member name. A later entry for the same position
					// overwrites an earlier one.
					var split = s.Split('=');
					EFormationPosition formationPosition = (EFormationPosition)Enum.Parse(typeof(EFormationPosition), split[0]);
					float angle = (float)Convert.ToDouble(split[1], System.Globalization.CultureInfo.InvariantCulture);

					settings.supportRunAngles[formationPosition] = angle;
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to get support run angle from: " + s + " Error: " + ex.ToString());
				}
			}
		}

		// Camera
		// ################################
		var camera_split = settings.cameraZoomData.Split(',');
		if (camera_split.Length > 0)
		{
			// Kept in data order, unsorted, so the saved PlayerPrefs zoom index refers to this
			// order. Creating this list is what makes IsValid true.
			settings.cameraZoom = new List<CameraZoom>();
			foreach (string s in camera_split)
			{
				try
				{
					settings.cameraZoom.Add(new CameraZoom(s));
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to create CameraZoom data! Error: " + ex.Message);
				}
			}
		}
	}

	/*!
	 * @brief Get settings with given key/name
	 * @param name Key/name of the settings to get
	 * @return Returns Settings object if found, or null if none are found with given key.
	 **/
	public Settings GetSettings(string name = "default")
    {
        if(!m_settings.ContainsKey(name))
        {
            Debug.LogWarning("No settings found for key: " + name);
            return null;
        }

        return m_settings[name];
    }

	/*!
	 * @brief Set current Settings to the Settings object with given key/name.
	 * @param name Key/name of the settings to get and set as current.
	 * @return Returns true if settings are found and set to current, otherwise false.
	 **/
	public bool SetCurrentSettings(string name)
    {
		// On a miss, Current keeps its previous profile.
		var settings = GetSettings(name);
		if (settings == null)
			return false;

		Current = settings;
		return true;
    }

	/// <summary>
	/// Results are cached. Unless forceClean is set, a second call reports success immediately
	/// without reloading. forceLocal and allowLocalSave are not read here.
	/// </summary>
	public void LoadSettings(Action<bool, bool> onDone, bool forceClean = false, bool forceLocal = false, bool allowLocalSave = false)
	{
		// The callback must be stored before LoadFromDB runs, because LoadFromDB ends by calling
		// it.
		m_onDone = onDone;

		// Clearing first lets the reload add the same names again without Dictionary.Add throwing.
		if (forceClean)
			m_settings.Clear();
		else if (m_settings.Count > 0)
		{
			onDone(true, true);
			return;
		}

		LoadFromDB();
		return;
	}

	/// <summary>
	/// Coroutine that requests profiles from the server and polls once per frame until the request
	/// finishes or the wait runs out. A failure or a timeout falls back to the local database.
	/// </summary>
	IEnumerator LoadFromRemoteDB()
	{
		// Counted down by Time.deltaTime, so the 5-second wait follows scaled game time.
		float maxWait = 5f;
		bool loadedFromLocal = false;
		bool loadingSettings = true;
		GetGameSettings((List<Settings> settings) => {
			loadingSettings = false;

			foreach (var s in settings)
			{
				m_settings.Add(s.name, s);
				LoadDone(s);
			}
		},
		(string error) => {
			// The flag limits the local fallback to one run, whether an error or the timeout
			// triggers it first.
			if (!loadedFromLocal)
			{
				Debug.LogWarning("Failed to download remote game settings, loading from local DB. Error: " + error);
				LoadFromDB();

				loadingSettings = false;
				loadedFromLocal = true;
			}
		});

		while (loadingSettings)
		{
			// On timeout the local database is loaded unless an earlier error already loaded it,
			// and the loop ends.
			if (maxWait <= 0f)
			{
				if (!loadedFromLocal)
				{
					LoadFromDB();

					Debug.LogWarning("Failed to download remote game settings, loading from local DB. Error: Timeout");
					loadedFromLocal = true;
				}
				break;
			}

			maxWait -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Points Current at the "default" profile and reports success, with the second argument
		// saying whether local data was used.
		Current = GetSettings();
		m_onDone(true, loadedFromLocal);
	}

	/// <summary>
	/// Asks AskServer for a list of Settings objects from the game-settings endpoint and passes the
	/// result or an error string to the matching callback.
	/// </summary>
	void GetGameSettings(Action<List<Settings>> onDone, Action<string> onError)
	{
		AskServer.RequestFilledObjects<Settings>("request/getGameSettings.php", false, onDone, onError);
	}

	/// <summary>
	/// Reads every profile from DatabaseManager, registers it by name and runs LoadDone on it. It
	/// then sets Current to "default" and reports (true, true) through the stored callback.
	/// </summary>
	void LoadFromDB()
	{
		var allSettings = DatabaseManager.Instance.GetGameSettings();
		foreach (var s in allSettings)
		{
			m_settings.Add(s.name, s);
			LoadDone(s);
		}

		Current = GetSettings();
		m_onDone(true, true);
	}

	private bool LoadSettings(string json)
	{
		// The JSON top level must be an array of objects. A null result is handled by the list
		// overload.
		return LoadSettings((List<object>)Json.Deserialize(json));
	}

	private bool LoadSettings(List<object> dataList)
	{
		if (dataList == null)
		{
			Debug.LogError("Can not load settings from null!");
			return false;
		}

		// Each element must be a string-keyed dictionary that DataFiller.Fill maps onto a new
		// Settings object.
		for (int i = 0; i < dataList.Count; ++i)
		{
			Settings newSettings = new Settings();

			Dictionary<string, object> data = (Dictionary<string, object>)dataList[i];
			if (DataFiller.Fill(newSettings, data))
			{
				// The first profile with a given name is kept, and later duplicates are skipped
				// without a log.
				if (!m_settings.ContainsKey(newSettings.name))
				{
					m_settings.Add(newSettings.name, newSettings);
					LoadDone(newSettings);
				}
			}
			else
			{
				Debug.LogError("Failed to load GameSettings from json!");
			}
		}

		Current = GetSettings();
		// Compares the total stored count with the input length, so profiles left from earlier
		// loads count toward the result.
		return m_settings.Count == dataList.Count;
	}
}
