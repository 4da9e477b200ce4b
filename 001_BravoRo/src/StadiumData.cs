/*
 * Holds a stadium's randomization ranges and colors; each call to a getter draws a fresh tier
 * count or crowd fullness from those ranges.
 */
using UnityEngine;
using SimpleSQL;

public class StadiumData
{
    public enum EVisualChanges
    {
        None,
        StadiumColor,
        StadiumColorAndSeatColor
    }

    /// <summary>
    /// Defaults give 2 or 3 tiers, a full crowd and a banner amount of 1.
    /// </summary>
    public StadiumData()
    {
        bannerAmount = 1f;
        crowdFullnessMax = 1f;
        crowdFullnessMin = 1f;
        tierMin = 2;
        tierMax = 3;
    }

    [PrimaryKey]
    public int id { get; set; }

    public int tierMin { get; set; }
    public int tierMax { get; set; }
    public float crowdFullnessMin { get; set; }
    public float crowdFullnessMax { get; set; }
    public float bannerAmount { get; set; }
    public EVisualChanges visualChanges { get; set; }
    public string stadiumColor { get; set; }
    public string seatColor { get; set; }

    [Ignore]
    public int lastNumTiers { get; private set; }

    public int GetNumTiers()
    {
        // The integer Random.Range excludes its upper bound, hence tierMax+1, so with the defaults
        // this returns 2 or 3. A tierMin below 1 is raised to 1, and each draw is kept in
        // lastNumTiers.
        lastNumTiers = Random.Range(Mathf.Max(1,tierMin), tierMax+1);
        return lastNumTiers;
    }

    public float GetCrowdFullness()
    {
        // The result is clamped to 0..1 even if the stored bounds lie outside that range.
        return Mathf.Clamp01(Random.Range(crowdFullnessMin, crowdFullnessMax));
    }

    public float GetBannerAmount()
    {
        return bannerAmount;
    }
}
