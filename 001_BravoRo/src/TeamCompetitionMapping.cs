/*
 * One row placing a team in a competition and group, with flags for filler teams and continental
 * competitions; the database assigns the id.
 */
using SimpleSQL;

public class TeamCompetitionMapping
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public bool isFillerTeam { get; set; }
    public int teamId { get; set; }
    public int competitionId { get; set; }
    public int groupId { get; set; }
    public bool continentalCompetition { get; set; }
    
    public override string ToString()
    {
        return "Id: " + teamId + " groupId: " + groupId;
    }
}
