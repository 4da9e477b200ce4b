using System.Collections.Generic;
using System;

public static class FormationPositionHelper
{
    public static List<EFormationPosition> GetAttackingPositions()
    {
        List<EFormationPosition> positions = new List<EFormationPosition>();
        // Follows enum declaration order, so the list order changes if the enum is reordered.
        foreach(EFormationPosition position in Enum.GetValues(typeof(EFormationPosition)))
        {
            if (IsPositionAttacking(position))
            {
                positions.Add(position);
            }
        }

        return positions;
    }

    public static List<EFormationPosition> GetMidfieldPositions()
    {
        List<EFormationPosition> positions = new List<EFormationPosition>();
        foreach (EFormationPosition position in Enum.GetValues(typeof(EFormationPosition)))
        {
            if (IsPositionMidfield(position))
            {
                positions.Add(position);
            }
        }

        return positions;
    }

    public static List<EFormationPosition> GetDefendingPositions()
    {
        List<EFormationPosition> positions = new List<EFormationPosition>();
        foreach (EFormationPosition position in Enum.GetValues(typeof(EFormationPosition)))
        {
            if (IsPositionDefending(position))
            {
                positions.Add(position);
            }
        }
        return positions;
    }

    public static bool IsPositionAttacking(EFormationPosition position)
    {
        switch (position)
        {
            case EFormationPosition.LF:
            case EFormationPosition.LSS:
            case EFormationPosition.SS:
            case EFormationPosition.RSS:
            case EFormationPosition.RF:
            case EFormationPosition.LCF:
            case EFormationPosition.CF:
            case EFormationPosition.RCF:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// GK counts as defending unless ignoreGK is set.
    /// </summary>
    public static bool IsPositionDefending(EFormationPosition position, bool ignoreGK = false)
    {
        if (ignoreGK && position == EFormationPosition.GK)
            return false;

        switch (position)
        {
            case EFormationPosition.GK:
            case EFormationPosition.SW:
            case EFormationPosition.LB:
            case EFormationPosition.LCB:
            case EFormationPosition.CB:
            case EFormationPosition.RCB:
            case EFormationPosition.RB:
            case EFormationPosition.LWB:
            case EFormationPosition.RWB:
                return true;
            default:
                return false;
        }
    }

    public static bool IsPositionMidfield(EFormationPosition position)
    {
        switch (position)
        {
            case EFormationPosition.LDM:
            case EFormationPosition.DM:
            case EFormationPosition.RDM:
            case EFormationPosition.LM:
            case EFormationPosition.LCM:
            case EFormationPosition.CM:
            case EFormationPosition.RCM:
            case EFormationPosition.RM:
            case EFormationPosition.LW:
            case EFormationPosition.LAM:
            case EFormationPosition.AM:
            case EFormationPosition.RAM:
            case EFormationPosition.RW:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// LB and RB are included, but LWB, RWB and the other wide positions below cover only some of
    /// the wing roles; the list is explicit rather than derived.
    /// </summary>
    public static bool IsPositionWing(EFormationPosition position)
    {
        switch (position)
        {
            case EFormationPosition.RB:
            case EFormationPosition.LWB:
            case EFormationPosition.RWB:
            case EFormationPosition.LM:
            case EFormationPosition.RM:
            case EFormationPosition.LW:
            case EFormationPosition.RW:
            case EFormationPosition.LF:
            case EFormationPosition.LB:
            case EFormationPosition.RF:
                return true;
            default:
                return false;
        }
    }

    public static bool IsPositionsInSameCategory(EFormationPosition pos1, EFormationPosition pos2)
    {
        // GK shares a category only with itself, even though IsPositionDefending counts it as
        // defending.
        if ((pos1 == EFormationPosition.GK || pos2 == EFormationPosition.GK) && pos1 != pos2)
            return false;

        // Benched, and any position outside all three groups, is in no category, so it never
        // matches another position here.
        return IsPositionAttacking(pos1) && IsPositionAttacking(pos2) ||
               IsPositionMidfield(pos1) && IsPositionMidfield(pos2) ||
               IsPositionDefending(pos1) && IsPositionDefending(pos2);
    }

    /// <summary>
    /// Tries to create an FormationPosition from the input string.
    /// Returns EFormationPosition.Benched if it couldn't parse it.
    /// </summary>
    /// <param name="position">The position string to convert</param>
    /// <returns>The converted EFormationPosition</returns>
    public static EFormationPosition ParseFormationPosition(string position)
    {
        try
        {
            // The match ignores case, so "cf" and "CF" both parse.
            return (EFormationPosition)Enum.Parse(typeof(EFormationPosition), position, true);
        }
        catch (ArgumentException)
        {
            // Alias checks are case-sensitive, unlike Enum.Parse above.
            if (position == "ST")
            {
                return EFormationPosition.CF;
            }
            else if (position == "CMF")
            {
                return EFormationPosition.CM;
            }
            else if (position == "AMF")
            {
                return EFormationPosition.AM;
            }
            else if (position == "DMF")
            {
                return EFormationPosition.DM;
            }
            else
            {
                // Any unrecognised text becomes Benched, so bad data quietly takes a player off
                // the pitch.
                return EFormationPosition.Benched;
            }
        }
    }

    /// <summary>
    /// Sorts to make sure goalkeeper ends up first, then defenders, midfielders and attackers.
    /// Then compares by positions or skills depending on if in same category.
    /// </summary>
    /// <param name="player1"></param>
    /// <param name="player2"></param>
    /// <returns></returns>
    public static int CurrentPositionSort(PlayerData player1, PlayerData player2)
    {
        EFormationPosition position1 = player1.DynamicInfo.CurrentPosition;
        EFormationPosition position2 = player2.DynamicInfo.CurrentPosition;
        // Positions in the same category are ordered by enum value, and players in the same
        // position by higher skill sum first.
        if (IsPositionsInSameCategory(position1, position2))
        {
            // Same position, order by skills
            if (position1 == position2)
                return player2.GetSkillSum().CompareTo(player1.GetSkillSum());

            return position1.CompareTo(position2);
        }

        // PositionSort only looks at the first argument that matches a rank, so when both
        // positions fall in no category it returns 0.
        return PositionSort(position1, position2);
    }

    /// <summary>
    /// Sorts to make sure goalkeeper ends up first, then defenders, midfielders and attackers.
    /// Then compares by positions or skills depending on if in same category.
    /// </summary>
    /// <param name="player1"></param>
    /// <param name="player2"></param>
    /// <returns></returns>
    public static int CurrentPositionSort(Player player1, Player player2)
    {
        return CurrentPositionSort(player1.Info, player2.Info);
    }

    /// <summary>
    /// Sorts by total skill sum of a player.
    /// </summary>
    /// <param name="player1"></param>
    /// <param name="player2"></param>
    /// <returns></returns>
    public static int SkillSort(PlayerData player1, PlayerData player2)
    {
        // The order is descending: the higher skill sum sorts first.
        return player2.GetSkillSum().CompareTo(player1.GetSkillSum());
    }

    /// <summary>
    /// Sorts to make sure goalkeeper ends up first, then defenders, midfielders and attackers.
    /// Then compares by positions or skills depending on if in same category.
    /// </summary>
    /// <param name="player1"></param>
    /// <param name="player2"></param>
    /// <returns></returns>
    public static int BestPositionSort(PlayerData player1, PlayerData player2)
    {
        EFormationPosition position1 = player1.BestPosition;
        EFormationPosition position2 = player2.BestPosition;
        if (IsPositionsInSameCategory(position1, position2))
        {
            // Same position, order by skills
            if (position1 == position2)
                return player2.GetSkillSum().CompareTo(player1.GetSkillSum());

            return position1.CompareTo(position2);
        }

        return PositionSort(position1, position2);
    }

    /// <summary>
    /// Sorts to make sure goalkeeper ends up first, then defenders, midfielders and attackers.
    /// Then compares by positions or skills depending on if in same category.
    /// </summary>
    /// <param name="player1"></param>
    /// <param name="player2"></param>
    /// <returns></returns>
    public static int BestPositionSort(Player player1, Player player2)
    {
        return BestPositionSort(player1.Info, player2.Info);
    }

    public static int PositionSort(EFormationPosition p1, EFormationPosition p2)
    {
        // If both positions are GK this returns -1 instead of 0, so PositionSort alone is not
        // symmetric; callers settle same-category pairs before reaching it.
        if (p1 == EFormationPosition.GK)
            return -1;
        if (p2 == EFormationPosition.GK)
            return 1;

        if (IsPositionDefending(p1))
            return -1;
        if (IsPositionDefending(p2))
            return 1;

        if (IsPositionMidfield(p1))
            return -1;
        if (IsPositionMidfield(p2))
            return 1;

        if (IsPositionAttacking(p1))
            return -1;
        if (IsPositionAttacking(p2))
            return 1;

        return 0;
    }

    /// <summary>
    /// Sorts by their pitch index, ordered with lowest index first.
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <returns></returns>
    public static int PitchIndexSort(PlayerData p1, PlayerData p2)
    {
        // Compares by EPitchIndex enum value, so where Benched and GoalKeeper sort depends on
        // their underlying numbers.
        return p1.DynamicInfo.PitchIndex.CompareTo(p2.DynamicInfo.PitchIndex);
    }

    /// <summary>
    /// Sorts by their pitch index, ordered with lowest index first.
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <returns></returns>
    public static int PitchIndexSort(Player p1, Player p2)
    {
        return FormationPositionHelper.PitchIndexSort(p1.Info, p2.Info);
    }

    /// <summary>
    /// Sorts players by their bench indices (1st sub first, 2nd sub second, etc.).
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <returns></returns>
    public static int BenchedIndexSort(PlayerData p1, PlayerData p2)
    {
        return p1.DynamicInfo.BenchedIndex.CompareTo(p2.DynamicInfo.BenchedIndex);
    }

    public static int BenchedIndexSort(Player p1, Player p2)
    {
        return FormationPositionHelper.BenchedIndexSort(p1.Info, p2.Info);
    }

    [Obsolete]
    public static int PlayerSort(PlayerData row1, PlayerData row2)
    {
        if (row1 == null && row2 == null) return 0;// 0 is neutral
        // With one null argument it returns -1 whichever side is null, so the result is not
        // antisymmetric.
        if (row1 == null || row2 == null) return -1;

        // Between players that are in the pitch, display them by the order they are on the pitch
        if (row1.DynamicInfo.PitchIndex == EPitchIndex.GoalKeeper)
            return 1;
        if (row2.DynamicInfo.PitchIndex == EPitchIndex.GoalKeeper)
            return -1;
        
        // Otherwise, order by best position first
        if (row1.DynamicInfo.PitchIndex == EPitchIndex.Benched && row2.DynamicInfo.PitchIndex == EPitchIndex.Benched)
        {
            // A benched goalkeeper also goes to the end of the bench group.
            if (row1.BestPosition == EFormationPosition.GK)
                return 1;
            if (row2.BestPosition == EFormationPosition.GK)
                return -1;

            return row1.BestPosition.CompareTo(row2.BestPosition);
        }
        else if (row2.DynamicInfo.PitchIndex == EPitchIndex.Benched)
        {
            return -1;
        }
        else if (row1.DynamicInfo.PitchIndex == EPitchIndex.Benched)
        {
            return 1;
        }

        return row1.DynamicInfo.PitchIndex.CompareTo(row2.DynamicInfo.PitchIndex);
    }
}
