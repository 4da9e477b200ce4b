/*
 * Runs a free kick that can be either a pass or a direct shot. A human taker's swipe is turned
 * into a shot direction, target, curve and force level, and DoControlledPlayerAction shoots with
 * them. Without a swipe it falls back to the inherited pass handling. An AI taker close enough to
 * the opponent's end rolls AIShotChance and shoots at a random point across the goal mouth;
 * otherwise it passes as the base class does. Run keeps the taker walking onto the near side of
 * the ball until they touch it.
 */
using UnityEngine;

public class FreeKickAI : PassActionAI
{
    /// <summary>
    /// Fraction of the pitch height, measured from the opponent's end line, within which an AI
    /// taker may consider shooting.
    /// </summary>
    public float DownfieldReachForWall
    {
        get; set;
    }

    public float AIShotChance
    {
        get; set;
    }

    public override void Setup(Player player, Vector2 targetPosition)
    {
        base.Setup(player, targetPosition);

        // Only human-controlled takers listen for swipes. OnEnable repeats the subscription when
        // the component is re-enabled, and OnDisable and OnDestroy remove it.
        if (player.IsPCPlayer)
        {
            InputWrapper.EventSwipeEnd += OnGotSwipeEnd;
        }
    }

    protected override void OnEnable()
    {
        if (m_player != null && m_player.IsPCPlayer)
        {
            InputWrapper.EventSwipeEnd += OnGotSwipeEnd;
        }

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        InputWrapper.EventSwipeEnd -= OnGotSwipeEnd;
        base.OnDisable();
    }

    private void OnGotSwipeEnd(Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle)
    {
        Vector2 swipe = swipeEnd - swipeStart;

        PlayerController.Instance.InputTimer.InputReceived(PlayerController.EInputType.Swipe, swipe.normalized, swipe.magnitude, 0f);

        m_shotTarget = swipeEnd;

        m_shootCurveAngle = swipeCurveAngle;
        m_shootDirection = swipe.normalized;

        // The force level comes from swipe speed: the swipe's length divided by its duration.
        m_shotForceLevel = PlayerController.Instance.CalculateSwipeForceFactorFromSpeed(swipe.magnitude / swipeTime);

        m_playerHasSwiped = true;
        m_inputReceived = true;
    }

    public override bool Run()
    {
        bool isInBallPossession = base.Run();

        // When the base reports no possession and the taker is not yet touching the ball, the
        // target moves to the point on the ball's surface facing the player. True is returned so
        // the action stays active.
        if (!isInBallPossession && !MathHelper.IsColliding(m_player.Physics, Ball.Instance, false))
        {
            Vector2 colVec = (Ball.Instance.Position - m_player.Physics.CollisionPoint).normalized;

            SetTargetPosition(Ball.Instance.Position - colVec * Ball.Instance.Radius);

            return true;
        }

        return isInBallPossession;
    }

    bool m_playerHasSwiped = false;

    Vector2 m_shootDirection = Vector2.zero;
    Vector2 m_shotTarget = Vector2.zero;

    float m_shootCurveAngle;
    Ball.EShotForce m_shotForceLevel;

    protected override void DoControlledPlayerAction()
    {
        if (m_playerHasSwiped == false)
        {
            base.DoControlledPlayerAction();
        }
        else
        {
            m_player.RequestShoot(m_shootDirection, m_shotTarget, m_shotForceLevel, m_shootCurveAngle, false);

            m_player.UpdateControlledPlayerBehavior();

            // Both flags are cleared so that another swipe is needed before the next shot.
            m_playerHasSwiped = false;
            m_inputReceived = false;
        }
    }

    protected override void DoAIPlayerAction()
    {
        // Example: with pitch height 100 and DownfieldReachForWall 0.3, a left-side taker
        // qualifies above y 70 and a right-side taker below y 30.
        if (m_player.IsOnLeftSide && m_player.Physics.Position.y > GameGlobals.Pitch.Bounds.height * (1f - DownfieldReachForWall)
            || !m_player.IsOnLeftSide && m_player.Physics.Position.y < GameGlobals.Pitch.Bounds.height * (DownfieldReachForWall))
        {
            if (UnityEngine.Random.Range(0f, 1f) <= AIShotChance)
            {
                AttemptShot();
                return;
            }
        }

        base.DoAIPlayerAction();
    }

    private void AttemptShot()
    {
        Goal opponentGoal = m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
        float goalFrameLeftX = opponentGoal.PositionedGoalFrame.xMin;

        Vector2 target = opponentGoal.PositionedGoalFrame.center;
        // The target keeps the frame's vertical centre but takes a random x from the left post
        // across the full frame width.
        target.x = goalFrameLeftX + UnityEngine.Random.Range(0f, opponentGoal.GoalFrame.width);

        Vector2 direction = (target - m_player.Physics.Position).normalized;

        // The curve is uniform within plus or minus half the configured maximum.
        float finalCurveAngle = UnityEngine.Random.Range(
            -GameSettings.Current.maxShotCurveAngleLimit,
            GameSettings.Current.maxShotCurveAngleLimit) * 0.5f;

        Ball.EShotForce forceLevel = UnityEngine.Random.Range(0f, 1f) < 0.5f ? Ball.EShotForce.High : Ball.EShotForce.Middle;

        // A zero direction, which happens when the target coincides with the player's position,
        // cannot aim a shot, so the base pass is used instead.
        if (direction.sqrMagnitude > 0)
        {
            m_player.RequestShoot(direction, target, forceLevel, finalCurveAngle, false);
            m_player.UpdateControlledPlayerBehavior();
        }
        else
        {
            base.DoAIPlayerAction();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        InputWrapper.EventSwipeEnd -= OnGotSwipeEnd;
    }
}
