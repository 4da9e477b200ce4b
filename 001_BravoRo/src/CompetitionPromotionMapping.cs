/// <summary>
/// Which teams of one competition go on to another: qualificationTypeId n > 0 is the n-th place of
/// each group, n < 0 counts from the bottom, 100 and up are CompetitionDefines.EQualificationType.
/// </summary>
public class CompetitionPromotionMapping
{
    public int promoteFromCompId { get; set; }
    public int promoteToCompId { get; set; }
    public int qualificationTypeId { get; set; }
    public int fillerTeamCount { get; set; }
}
