using System;
using UnityEngine;

/// <summary>
/// Referee for tackles: a slide tackle that reaches the player before the ball is a foul. The card
/// depends on the angle of the tackle (from behind, from the side or from the front), the restart on
/// where it happened (a penalty inside the offender's own penalty area, else a free kick).
/// On Awake it registers itself as GameGlobals.FoulCheck.
/// </summary>
public class FoulCheck : MonoBehaviour
{
	public enum EFoulType
	{
		None,
		FreeKick,
		PenaltyShot
	}

	public enum ECardType
	{
		None,
		YellowCard,
		RedCard
	}

	/// <summary>
	/// Offender, victim, foul type, card, foul position.
	/// </summary>
	public static event Action<Player, Player, EFoulType, ECardType, Vector2> EventFoulOccurred;

	public bool DisableChecks { get; set; }

	private void Awake()
	{
		GameGlobals.FoulCheck = this;
	}

	private void OnEnable()
	{
		Player.EventTackleOccurred += OnTackleOccurred;
	}

	private void OnDisable()
	{
		Player.EventTackleOccurred -= OnTackleOccurred;
	}

	private void OnDestroy()
	{
		if (GameGlobals.FoulCheck == this)
		{
			GameGlobals.FoulCheck = null;
		}
	}

	/// <summary>
	/// For slide tackles the tackle event carries the angle between the facing directions of tackler and victim.
	/// </summary>
	private void OnTackleOccurred(Player tackler, Player victim, Vector2 direction, float angleOrPercentage, bool isSlideTackle, bool injured)
	{
		if (DisableChecks || !isSlideTackle || tackler == null || victim == null || tackler.Team == victim.Team)
		{
			return;
		}

		// Taking the ball first makes it a fair tackle.
		if (tackler.HasSlideTackledBall)
		{
			return;
		}

		if (GameSession.Exists() && GameSession.IsRunningAnySequence)
		{
			return;
		}

		ECardType cardType = DetermineCard(tackler, angleOrPercentage);

		Goal ownGoal = tackler.IsOnLeftSide ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;
		Vector2 foulPosition = victim.Physics.Position;
		EFoulType foulType = ownGoal.PenaltyArea.Contains(foulPosition) ? EFoulType.PenaltyShot : EFoulType.FreeKick;

		InvokeFoulCallback(tackler, victim, cardType, foulType);

		if (EventFoulOccurred != null)
		{
			EventFoulOccurred(tackler, victim, foulType, cardType, foulPosition);
		}
	}

	private ECardType DetermineCard(Player tackler, float tackleAngle)
	{
		GameSettings.Settings settings = GameSettings.Current;
		ECardType cardType = ECardType.None;

		// An angle near 0 means both face the same way: the tackle came from behind.
		if (tackleAngle <= 45f)
		{
			cardType = UnityEngine.Random.Range(0f, 1f) < settings.redCardChance ? ECardType.RedCard : ECardType.YellowCard;
		}
		else
		{
			float yellowChance = tackleAngle <= 90f ? settings.sideBackYellowCardChance : (tackleAngle <= 135f ? settings.sideFrontYellowCardChance : settings.frontYellowCardChance);
			if (UnityEngine.Random.Range(0f, 1f) < yellowChance)
			{
				cardType = ECardType.YellowCard;
			}
		}

		// A second yellow card is a red one.
		if (cardType == ECardType.YellowCard && tackler.DynamicInfo.Card == ECardType.YellowCard)
		{
			cardType = ECardType.RedCard;
		}

		return cardType;
	}

	/// <summary>
	/// Books the card on the offender.
	/// </summary>
	public void InvokeFoulCallback(Player penalizedPlayer, Player victim, ECardType cardType, EFoulType foulType)
	{
		if (cardType != ECardType.None)
		{
			penalizedPlayer.ReceivedCard(cardType, CareerManager.InCareer ? CareerManager.CurrentRoundNum : 0);
		}
	}
}
