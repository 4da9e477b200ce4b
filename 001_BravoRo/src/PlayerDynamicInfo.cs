/*
 * Tracks a player's status between rounds: red-card bans, yellow-card totals, injury countdown and
 * queued news. The constructor copies the id and team from PlayerData, optionally loads records,
 * then restores counters from save data if given. Each round, UpdateStatusAndClearNews advances
 * injury and cards, and CreateSaveData snapshots the counters in the same fields that LoadSaveData
 * reads back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerDynamicInfo
{
	public int id = 0;
	private EPitchIndex pitchIndex = EPitchIndex.Benched;
	public EPitchIndex PitchIndex {
		get { return pitchIndex; }
		set { pitchIndex = value; }
	}
	public int BenchedIndex { get; set; }
	private int teamId;
	private EFormationPosition currentPosition;
	public EFormationPosition CurrentPosition {
		get { return currentPosition; }
		set { currentPosition = value; }
	}

	/// <summary>
	/// RedCard here means banned, with m_cardRounds counting the ban rounds left.
	/// </summary>
	private FoulCheck.ECardType m_card;        
	private int m_cardRounds = 0;      
	private int m_yellowCardCount = 0;    
	private bool m_yellowCardToRed = false;
	private int m_injuryLength = 0; 
	private float m_injuredRounds = 0f; 
	private List<TeamNews> m_playerNews = new List<TeamNews>();
	
	private PlayerDynamicSaveData m_saveData = null;
	private PlayerData m_data;
	private PlayerRecordData m_records;
	
	public PlayerDynamicInfo(PlayerData info, PlayerDynamicSaveData saveData, bool useRecordData)
	{
		id = info.id;
		this.teamId = info.teamId;

		this.m_data = info;

		if(this.m_records == null && useRecordData)
		{
			this.m_records = PlayerRecordData.LoadOrCreate(this.id, true);
		}
		
		if(saveData != null)
		{
			LoadSaveData(saveData);
		}
	}
	
	public bool IsInjured { get { return m_injuredRounds < m_injuryLength; } }
	/// <summary>
	/// Rounds left, rounded up by flooring progress: length 3 and progress 1.5 gives 3 - 1 = 2.
	/// </summary>
	public int InjuryRounds { get { return m_injuryLength - Mathf.FloorToInt(m_injuredRounds); } }
	public bool IsBanned { get { return m_card == FoulCheck.ECardType.RedCard; } }

	public FoulCheck.ECardType Card { get { return m_card; } }
	public int CardRounds { get { return m_cardRounds; } }
	public int CardYellowCount { get { return m_yellowCardCount; } }
	
	public int GetEnergyAffectedValue(int statValue, int minValue = 0)
	{
		// Injured players pass 0 instead of 1 to the energy change; the result never drops below
		// minValue.
		return Mathf.Max(minValue, statValue - GameSettings.Current.GetEnergyBasedChange(IsInjured ? 0f : 1f));
	}

	public int GetStatsModification(int statsValue)
	{
		return statsValue;
	}

	public void ReceivedCard(FoulCheck.ECardType cardType, int roundNum = 0, int banLength = 3, bool dueToYellow = false)
	{
		// Only an active red card stacks its ban: 2 rounds left plus another red of 3 gives 5;
		// anything else replaces the count.
		bool hadCardAlready = (m_card == FoulCheck.ECardType.RedCard);
		m_card = cardType;
		if(hadCardAlready)
		{
			m_cardRounds += banLength;
		}
		else
		{
			m_cardRounds = banLength;
		}
		
		if(m_card == FoulCheck.ECardType.RedCard)
		{

		}
		else
		{
			// Every non-red card adds to the yellow total; red cards given by CheckYellowCardCount
			// do not.
			m_yellowCardCount++;
		}
	}

	public void CheckYellowCardCount(int roundNum)
	{
		// At five yellows a two-round ban is given once, guarded by the flag; at nine the count
		// and flag reset with a four-round ban.
		if(!m_yellowCardToRed && m_yellowCardCount >= 5)
		{
			m_yellowCardToRed = true;
			ReceivedCard(FoulCheck.ECardType.RedCard, roundNum, 2);
		}
		else if(m_yellowCardCount >= 9)
		{
			m_yellowCardCount = 0;
			m_yellowCardToRed = false;
			ReceivedCard(FoulCheck.ECardType.RedCard, roundNum, 4);
		}
	}
	
	public List<TeamNews> UpdateStatusAndClearNews(int currentRoundNumber)
	{
		// Counters advance before news is handed out; the caller gets a copy, the list is emptied,
		// and null comes back when there is nothing.
		UpdateInjuryStatus();
		UpdateCardStatus();
		
		if(m_playerNews.Count > 0)
		{
			List<TeamNews> news = new List<TeamNews>(m_playerNews);
			m_playerNews.Clear();
			return news;
		}
		
		return null;
	}
	
	private void UpdateCardStatus()
	{
		if(m_card == FoulCheck.ECardType.None)
		{
			return;
		}
		
		if(m_card == FoulCheck.ECardType.YellowCard)
		{
			// A yellow card lasts a single update.
			m_card = FoulCheck.ECardType.None;
		}
		else if(m_card == FoulCheck.ECardType.RedCard)
		{
			// Two ban rounds clear after two updates: 2, then 1, then 0.
			--m_cardRounds;
			if(m_cardRounds <= 0)
			{
				m_card = FoulCheck.ECardType.None;
			}
		}
	}
	
	/**
	 * \brief Update the injury status and counter until it is healed.
	 * \param injuryReductionRate Reduction rate per devision. (default = 0f)
	 */
	private void UpdateInjuryStatus(float injuryReductionRate = 0f)
	{
		if(!IsInjured)
		{
			return;
		}

		// With the default rate of 0, each update adds exactly one round.
		m_injuredRounds += 1f + injuryReductionRate;
	}
	
	public void SetInjured(int injuryLength, bool addToNews = true)
	{		
		// Restarts progress; a length of 0 leaves the player uninjured.
		m_injuredRounds = 0f;
		m_injuryLength = injuryLength;
	}
	
	public PlayerDynamicSaveData CreateSaveData()
	{
		// A fresh object each call, also kept in m_saveData.
		m_saveData = new PlayerDynamicSaveData();			
		m_saveData.id = this.id;
		m_saveData.teamId = this.teamId;
		m_saveData.cardType = Card;
		m_saveData.cardRounds = m_cardRounds;
		m_saveData.cardYellowCount = m_yellowCardCount;
		m_saveData.cardYellowToRed = m_yellowCardToRed;
		m_saveData.injuredRounds = m_injuredRounds;
		m_saveData.injuryLength = m_injuryLength;
		
		return m_saveData;
	}
	
	private void LoadSaveData(PlayerDynamicSaveData saveData)
	{
		// Overwrites the id and team taken from PlayerData in the constructor.
		this.id = saveData.id;
		this.teamId = saveData.teamId;
		m_card = saveData.cardType;
		m_cardRounds = saveData.cardRounds;
		m_yellowCardCount = saveData.cardYellowCount;
		m_yellowCardToRed = saveData.cardYellowToRed;	
		m_injuredRounds = saveData.injuredRounds;
		m_injuryLength = saveData.injuryLength;
	}

	public PlayerRecordData Records {
		get{ return m_records; }
	}
}
