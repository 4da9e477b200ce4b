using UnityEngine;

/// <summary>
/// Class that contains util methods for different in-game calculations and algorithms.
/// </summary>
public static class StatCalculationsHelper
{
    /// <summary>
    /// Gets the world units based move speed of a player with given speed skill. 
    /// </summary>
    /// <param name="speedSkill">Player skill from 0 (slow speed) to 1 (max speed).</param>
    /// <param name="minMoveSpeed">Speed to move at with speed skill is equal to 0</param>
    /// <param name="maxMoveSpeed">Speed to move at with speed skill is equal to 1.</param>
    /// <param name="dribbling">The player is dribbling or not.</param>
    /// <returns>World units based move speed.</returns>
    public static float CalculateMoveSpeed(float speedSkill, float minMoveSpeed, float maxMoveSpeed, bool dribbling)
    {
        float dribblingMultiplier = dribbling ? GameSettings.Current.dribblingSlowdown : 1f;
        // Each skill point under SkillMax removes 10% of the min–max span. For example, with
        // SkillMax 15, skill 10 and a 2–4 range: 4 - 5·0.1·2 = 3. Skill at or below SkillMax - 10
        // reaches the minimum, and lower skill goes below it, because nothing clamps the result.
        float speed = maxMoveSpeed - ((GameGlobals.SkillMax - speedSkill) * 0.1f * (maxMoveSpeed - minMoveSpeed));
        return speed * dribblingMultiplier;
    }

    /// <summary>
    /// Calculates the probability for a support run.
    /// 1 is always go for support run.
    /// </summary>
    /// <param name="skill">Movement skill.</param>
    /// <param name="min">Minimum probability to go for a support run.</param>
    /// <returns>Probability for a support run.</returns>
    public static float CalculateSupportRunProbability(int skill, float min)
    {
        // Interpolates linearly, giving min at skill 0 and 1 at SkillMax. With min 0.4 and skill
        // at half of SkillMax, the result is 0.7.
        return min + (((1 - min) * skill) / GameGlobals.SkillMax);
    }

    /// <summary>
    /// Calculates the slide force of a player with given speed skill. 
    /// </summary>
    /// <param name="speedSkill">Player skill from 0 (slow speed) to 1 (max speed).</param>
    /// <param name="minSlideForce">Slide force to apply with speed skill is equal to 0</param>
    /// <param name="maxSlideForce">Slide force to apply with speed skill is equal to 1.</param>
    public static float CalculateSlideForce(float speedSkill, float minSlideForce, float maxSlideForce)
    {
        // The same 10%-per-point falloff as CalculateMoveSpeed, and likewise unclamped below
        // SkillMax - 10.
        return maxSlideForce - ((GameGlobals.SkillMax - speedSkill) * 0.1f * (maxSlideForce - minSlideForce));
    }

    /// <summary>
    /// Calculates the dribble force to use for a player given their speed skill.
    /// </summary>
    /// <param name="speedSkill">Player skill from 0 (slow speed) to 1 (max speed).</param>
    /// <returns>Dribble force.</returns>
    public static float CalculateDribbleForce(float speedSkill)
    {
        return CalculateMoveSpeed(speedSkill,
                                  GameSettings.Current.minMoveSpeed,
                                  GameSettings.Current.maxMoveSpeed,
                                  dribbling: true) * GameSettings.Current.dribblingForceScale;
    }

    /// <summary>
    /// Calculates the pass force required to make the ball travel to the given destination point.
    /// </summary>
    /// <param name="destinationPoint">Point the ball will travel to with this force.</param>
    /// <param name="applyExtraForce">Apply the extra passing force or not.</param>
    /// <returns>Pass force.</returns>
    public static float CalculatePassForce(Vector2 destinationPoint, bool applyExtraForce = true)
    {
        float force = Ball.Instance.ForceToCoverDistance(destinationPoint, Ball.Instance.Friction);

        // A factor of 0 or less disables the extra force rather than zeroing the pass.
        return force * ((applyExtraForce && GameSettings.Current.extraPassForceFactor > 0f) ? GameSettings.Current.extraPassForceFactor : 1f);
    }

    /// <summary>
    /// Determines a random high or low force level, based on current position of the ball.
    /// </summary>
    /// <param name="onOwnHalf">Is the ball on current player, team's side.</param>
    /// <param name="insidePenaltyArea">Is the Ball current in our penalty area.</param>
    /// <returns>Random shot force (between high and low).</returns>
    public static Ball.EShotForce GetRandomShotForceLevel(bool onOwnHalf, bool insidePenaltyArea)
    {
        // Own half always plays high or middle, 75/25. In the penalty area it is middle or low,
        // 50/50. Anywhere else it is roughly a third each. The own-half check wins if both flags
        // are set.
        float chance = Random.Range(0f, 1f);
        Ball.EShotForce shotForceLevel = Ball.EShotForce.None;

        if (onOwnHalf)
        {
            if (chance < 0.75f)
            {
                shotForceLevel = Ball.EShotForce.High;
            }
            else
            {
                shotForceLevel = Ball.EShotForce.Middle;
            }
        }
        else if (insidePenaltyArea)
        {
            if (chance < 0.5f)
            {
                shotForceLevel = Ball.EShotForce.Middle;
            }
            else
            {
                shotForceLevel = Ball.EShotForce.Low;
            }
        }
        else
        {
            if (chance < 0.33f)
            {
                shotForceLevel = Ball.EShotForce.Low;
            }
            else if (chance < 0.67f)
            {
                shotForceLevel = Ball.EShotForce.Middle;
            }
            else
            {
                shotForceLevel = Ball.EShotForce.High;
            }
        }

        return shotForceLevel;
    }
    /// <summary>
    /// Calculates the maximum range in pixels based on the skill stat (0-1).
    /// </summary>
    /// <param name="strengthSkill">Power stat of the player.</param>
    /// <param name="rangeLowerBound">Pixel range to use if the skill is 0.</param>
    /// <param name="rangeUpperBound">Pixel range to use if the skill is 1.</param>
    /// <returns>Range in pixels between the lower and upper bounds.</returns>
    public static float CalculateShotMaxRange(float strengthSkill, float rangeLowerBound, float rangeUpperBound)
    {
        // Linear in skill. For example, SkillMax 15, skill 6 and range 100–200 gives 140. Skill
        // above SkillMax extrapolates beyond the upper bound.
        float skillFactor = strengthSkill / GameGlobals.SkillMax; // 0 - 1
        return rangeLowerBound + (skillFactor * (rangeUpperBound - rangeLowerBound));
    }

    /// <summary>
    /// Calculates the shoot force to use based on the skill stat (0-1).
    /// </summary>
    /// <param name="strengthSkill">Power stat of the player.</param>
    /// <param name="lowerBound">Lower bound of the ball speed limit at which to interpolate.</param>
    /// <param name="upperBound">Upper bound of the ball speed limit at which to interpolate.</param>
    /// <returns>Shoot force between the lower and upper bounds.</returns>
    public static float CalculateShootForce(float strengthSkill, float lowerBound, float upperBound)
    {
        float skillFactor = strengthSkill / GameGlobals.SkillMax; // 0 - 1
        return lowerBound + (skillFactor * (upperBound - lowerBound));
    }

    /// <summary>
    /// Calculates the maximum swerve angle based on the skill stat (1-15).
    /// </summary>
    /// <param name="techniqueSkill">Technique stat of the player.</param>
    /// <param name="minCurveAngle">Minimum swerve angle for when skill stat is 0.</param>
    /// <param name="maxCurveAngle">Maximum swerve angle for when skill stat is 15.</param>
    public static float CalculateMaxSwerveAngle(float techniqueSkill, float minCurveAngle, float maxCurveAngle)
    {
        // See https://www.calculator.net/graphing-calculator.html?equation=y+%3D+(x%5E3%2F15%5E3)%3B+y+%3D+(x%5E3%2F15%5E3)*0.5%3B+y+%3D+(x%5E3%2F15%5E3)*0.25&xmin=1&xmax=15&ymin=0&ymax=1.5&x=8&y=0.534&thetamin=&thetamax=&thetastep=0.1&a11=&a12=&a21=&a22=&b1=&b2=&c1=&c2=&a1_1=&a1_2=&a2_1=&a2_2=&a3_1=&a3_2=&s1=&s2=&s3=&code=
        // We want to use the x^3/15^3 function on interval between x=1 and x=15
        // The angles themselves are uncalculated, as they're hardcoded in the Player class. The measurements can be changed here, but the actual swerve angle value constants are based on a measuered set of curve angles + a 50%-adjusted set of curve angles (using the 'graph' above to calculate the actual values)
        // Assumption for curve angle measuring is that the goal/camera is directed toward the direction of the player that is played, otherwise the curve angles are different than these measuerements

        // Normalized for bounds, from https://stackoverflow.com/questions/10756516/72-bit-integer-normalization
        float normalized = Mathf.Pow(techniqueSkill, 3f) / Mathf.Pow(GameGlobals.SkillMax, 3f); // ^3, because we used a x^3/15^3 function

        return minCurveAngle + (normalized * (maxCurveAngle - minCurveAngle));
    }

    /// <summary>
    /// Calculates a heading force to use for the given player.
    /// </summary>
    /// <param name="header">Player that is heading the ball.</param>
    /// <param name="headingDirection">Direction the player is heading.</param>
    /// <param name="headingSkill">Heading skill level of the player.</param>
    /// <param name="maxHeadingForce">Maximum heading force to use.</param>
    /// <param name="timeDiff">Time since last emitted heading event (to make heading slow down after a couple of frames).</param>
    /// <returns>Heading force to apply (or never apply) to the ball.</returns>
    public static float CalculateHeadingForce(Player header, Vector2 headingDirection, float headingSkill, float maxHeadingForce, float timeDiff)
    {
        // If you hit the ball twice (it never leaves the heading area), make the ball go slower. Max velocity time is 1s, this limit is probably not realistically happening with headings..
        float timeFactor = 1f - (timeDiff * 0.1f);

        // Next, in case opponents are close to you, make the ball less powerful
        int opponents = CollisionChecker.Instance.CheckOpponentsInVicinity(header, Player.ThreatDistance, out Player opp);
        // Each nearby opponent removes 10%, so ten or more would drive this to zero or below
        // before the clamp under it.
        float oppFactor = 1f - (0.1f * opponents);

        float facingFactor = Vector2.Dot(headingDirection, header.FacingDirection);
        // Both vectors are assumed to be unit length. The factor then runs from 0.6 when facing
        // away to 1.1 when facing the heading direction.
        float biasFactor = 0.85f + (0.25f * facingFactor); // Make it a little more biased towards the direction you're facing in, instead of the direction you're actually heading

        // The last factor is the combination of the other bias factors, but we have to prevent it from going lower than 50%, as otherwise headings would go really weird
        float lastFactor = Mathf.Max(0.5f, biasFactor * oppFactor * timeFactor);

        // Each skill point under SkillMax removes 5%, so 20 points below the max reaches 0.
        float skillFactor = 1f - ((GameGlobals.SkillMax - headingSkill) * 0.05f);

        // Now calculate the overall heading force
        return maxHeadingForce * skillFactor * lastFactor;
    }

    /// <summary>
    /// Calculates if the tackle from the given tackler to the ball carrier results in a successful tackle.
    /// </summary>
    /// <param name="tackler">Tackler making the tackle.</param>
    /// <param name="ballHolder">Ball carrier that is tackled.</param>
    /// <returns>True if the tackle resulted in ball changing possession, false if not.</returns>
    public static bool CalculateTackleSuccess(Player tackler, Player ballHolder, out float tackleAngle)
    {
        // Vector2.Angle returns 0–180 degrees. 0 means both players face the same way, so the
        // tackle comes from behind.
        tackleAngle = Vector2.Angle(tackler.FacingDirection, ballHolder.FacingDirection);

        // The override skips the roll but still reports the tackle angle.
        if (TutorialTackleOverride)
        {
            return true;
        }

        // Tackles from behind (≤45°) halve the tackler's stats, side tackles (≤135°) scale them to
        // 0.8, and head-on tackles keep full strength.
        float frontAngleModifier = 1f;
        if (tackleAngle <= 45f)
        {
            frontAngleModifier *= 0.5f;

        } else if (tackleAngle <= 135f)
        {
            frontAngleModifier *= 0.8f;
        }

        // If the carrier does not move, he cannot win by the impact force alone, so don't even use his strength in that case
        float strengthDependingOnMovement = ballHolder.Physics.Velocity.sqrMagnitude == 0f ? 0f : 1f;

        int winner = ActionRoller.SkillRoll(Mathf.RoundToInt(tackler.StrengthSkill * frontAngleModifier),
                                Mathf.RoundToInt(tackler.TacklingSkill * frontAngleModifier),
                                Mathf.RoundToInt(ballHolder.StrengthSkill * strengthDependingOnMovement),
                                Mathf.RoundToInt(ballHolder.TacklingSkill * strengthDependingOnMovement));

        // Attacker wins; tackle is a success
        return winner == 1;
    }

    /// <summary>
    /// Calculates the appropriate velocity for a nudge based on the two striking objects.
    /// </summary>
    /// <param name="tacklerStrength">Strength of player 'hitting'/tackling DEFENDER.</param>
    /// <param name="victimStrength">Strength of receiving player.</param>
    /// <param name="minNudgeForce">Minimum nudge force.</param>
    /// <param name="maxNudgeForce">Maximum nudge force.</param>
    public static float CalculateNudgeForce(float tacklerStrength, float victimStrength, float minNudgeForce, float maxNudgeForce)
    {
        // The result is linear in the strength difference, with 10% of the span per point. Equal
        // strengths give minNudgeForce, a weaker tackler gives less than the minimum, and nothing
        // clamps the result.
        return minNudgeForce + ((tacklerStrength - victimStrength) * 0.1f * (maxNudgeForce - minNudgeForce));
    }

    /// <summary>
    /// Calculates the force to use to kick the ball to another position during a goal kick.
    /// </summary>
    /// <param name="techniqueSkill">Technique stat from goal keeper.</param>
    /// <param name="min">Minimum heading force to use.</param>
    /// <param name="max">Maximum heading force to use.</param>
    /// <returns>Goal kick force (heading force) calculated based on the skill.</returns>
    public static float CalculateGoalKickForce(float techniqueSkill, float min, float max)
    {
        float skillFactor = techniqueSkill / GameGlobals.SkillMax;
        return min + (skillFactor * (max - min));
    }

    /// <summary>
    /// A global static flag. It stays set across matches until it is reset to false.
    /// </summary>
    public static bool TutorialTackleOverride = false;
}
