/*
 * Lays out a team's starting players as cards on a pitch and keeps at most one card highlighted.
 * On first use, the slot transforms are read from the grandchildren of positionParent. Setup then
 * puts each non-benched player's card into the first free slot for that player's position. Cards
 * are taken from the cards list in order. A click on a card goes through its OnSelected handler,
 * which swaps the highlight and raises this field's OnSelected; Select does the same from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIFormationField : MonoBehaviour
{
	public Action<PlayerData> OnSelected;

	public List<UIFormationFieldCard> cards;
	public RectTransform positionParent;

	private UIFormationFieldCard selectedCard;

	/// <summary>
	/// Slots read from the scene hierarchy. A slot whose card is null is free.
	/// </summary>
	private List<PositionMapping> positionMappings = new List<PositionMapping>();

	private class PositionMapping
	{
		public EFormationPosition position;
		public Transform transform;
		public UIFormationFieldCard card;

		public PositionMapping(EFormationPosition p, Transform t)
		{
			this.position = p;
			this.transform = t;
		}
	}

	public void Setup(FullTeamData teamData)
	{
		// The first call builds the slots. Later calls only mark them all free, so hierarchy
		// changes after the first Setup are not picked up.
		if (this.positionMappings.Count == 0)
		{
			MapPositions();
		}
		else
		{
			FreeAllPositions();
		}

		int index = 0;

		foreach (PlayerData p in teamData.Players)
		{
			if (p.DynamicInfo.CurrentPosition == EFormationPosition.Benched)
			{
				continue;
			}

			PositionMapping pm = GetFreePosition(p.DynamicInfo.CurrentPosition);
			if (pm == null)
			{
				throw new UnityException("Failed to get a free position for pos: " + p.DynamicInfo.CurrentPosition + " for player: " + p.GetFullName());
			}

			// Each placed player uses the next card, so the list must hold at least as many cards
			// as there are non-benched players.
			if (index >= this.cards.Count)
			{
				throw new UnityException("Not enough cards!");
			}

			UIFormationFieldCard card = this.cards[index];
			card.Setup(p, teamData);

			// Replaces any handler from an earlier Setup. The previous card is unhighlighted
			// before the new one is highlighted and reported.
			card.OnSelected = (cardButton) =>
			{
				if (this.selectedCard != null)
				{
					this.selectedCard.Select(false);
				}

				this.selectedCard = cardButton;
				this.selectedCard.Select(true);

				if (this.OnSelected != null)
				{
					this.OnSelected(this.selectedCard.playerData);
				}
			};

			pm.card = card;

			card.name = "card_" + p.GetOneName();
			card.transform.SetParent(pm.transform);
			card.transform.Reset();

			index++;
		}
	}

	public void Select(PlayerData playerData)
	{
		if (playerData == null)
		{
			if (this.selectedCard != null)
			{
				this.selectedCard.Select(false);
				this.selectedCard = null;
			}

			return;
		}

		// Cards are matched by PlayerData reference, not by value.
		UIFormationFieldCard card = this.cards.Find(c => c.playerData == playerData);
		if (card == null)
		{
			throw new UnityException("Failed to find card for player: " + playerData.GetFullName());
		}

		if (this.selectedCard != null)
		{
			this.selectedCard.Select(false);
		}

		card.Select(true);
		this.selectedCard = card;
	}

	private void MapPositions()
	{
		EFormationPosition p = EFormationPosition.Benched;

		for (int y = 0; y < positionParent.childCount; ++y)
		{
			Transform child = this.positionParent.GetChild(y);
			for (int i = 0; i < child.childCount; ++i)
			{
				Transform grandChild = child.GetChild(i);

				// A grandchild whose name does not parse as a position is logged and gets no slot.
				try 
				{
					p = FormationPositionHelper.ParseFormationPosition(grandChild.name);
					this.positionMappings.Add(new PositionMapping(p, grandChild));
				}
				catch (Exception)
				{
					Debug.LogError("Failed to get position type from name: " + grandChild.name);
				}
			}
		}
	}

	private void FreeAllPositions()
	{
		foreach (var pm in this.positionMappings)
		{
			pm.card = null;
		}
	}

	/// <summary>
	/// Returns the first free slot with exactly this position, so two slots for the same position
	/// fill in hierarchy order.
	/// </summary>
	private PositionMapping GetFreePosition(EFormationPosition position)
	{
		foreach (var pm in this.positionMappings)
		{
			if (pm.card == null && pm.position == position)
			{
				return pm;
			}
		}

		return null;
	}

	/// <summary>
	/// Asks formationData which position best fits the pitch index. If no free slot has that
	/// position, the last slot in the list is returned even if it is taken, or null if there are no
	/// slots.
	/// </summary>
	private PositionMapping GetFreePosition(FormationDataHandler formationData, EPitchIndex pitchIndex)
	{
		EFormationPosition position = EFormationPosition.Benched;
		if (!formationData.FindBestPosition((int)pitchIndex, out position))
		{
			return null;
		}

		PositionMapping lastMapping = null;

		foreach (var pm in this.positionMappings)
		{
			lastMapping = pm;
			if (pm.card == null && pm.position == position)
			{
				return pm;
			}
		}

		return lastMapping;
	}
}
