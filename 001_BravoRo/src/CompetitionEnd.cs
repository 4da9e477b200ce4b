/*
 * Table row keyed only by competitionId, with no other columns.
 */
using UnityEngine;
using SimpleSQL;

public class CompetitionEnd
{
    [PrimaryKey]
    public int competitionId { get; set; }
}
