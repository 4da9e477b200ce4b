using UnityEngine;

/// <summary>
/// The booked player, where the foul happened and the card shown.
/// </summary>
public class CardSequenceParams : SequenceParams
{
    public CardSequenceParams(Player player, Vector2 position, FoulCheck.ECardType cardType)
    {
        Player = player;
        Position = position;
        CardType = cardType;
    }

    public Player Player { get; private set; }
    public Vector2 Position { get; private set; }
    public FoulCheck.ECardType CardType { get; private set; }
}
