using System.Collections.Generic;

/// <summary>
/// Table order: points, then goal difference, then goals scored, each highest first.
/// </summary>
public class StandingsComparer : IComparer<StandingsEntry>
{
    public int Compare(StandingsEntry entry1, StandingsEntry entry2)
    {
        if (entry1.points != entry2.points)
        {
            return entry2.points.CompareTo(entry1.points);
        }
        if (entry1.GoalDifference != entry2.GoalDifference)
        {
            return entry2.GoalDifference.CompareTo(entry1.GoalDifference);
        }
        return entry2.goalsFor.CompareTo(entry1.goalsFor);
    }
}
