/*
 * Maps a single column holding the career's current round number.
 */
using UnityEngine;
using SimpleSQL;

public class CareerData
{
    public int currentRoundNum { get; set; }
}
