/*
 * Turns a corner kick into a single pass to a point on the pitch. For a human taker, a tap or long
 * tap inside the pitch bounds stores the destination through HandleTap and sets m_inputReceived.
 * DoControlledPlayerAction then makes the pass and notifies listeners. An AI taker instead picks a
 * teammate near the opponent's penalty spot, adds skill-based noise to the pass direction and
 * passes at once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CornerKickAI : PassActionAI
{
    /// <summary>
    /// Raised after each controlled corner pass; the AI path never raises it.
    /// </summary>
    public static Action OnActionTaken = null;

    protected override void OnGotTap(Gesture gesture)
    {
        Vector2 gestureInputPos = MathHelper.ConvertInputPosToWorld(gesture);

        if (!GameGlobals.Pitch.Bounds.Contains(gestureInputPos))
            return;

        // A tap whose nearest teammate is the taker himself has no target and is dropped.
        if (m_player.Team.FindClosestPlayer(gestureInputPos, false) == m_player)
        {
            return;
        }

        HandleTap(gestureInputPos, null);

        if (PlayerController.HasInstance && PlayerController.Instance.InputTimer != null)
        {
            PlayerController.Instance.InputTimer.InputReceived(PlayerController.EInputType.Tap, Vector2.zero, 0f, 0f);
        }
    }

    protected override void OnGotLongTap(Gesture gesture)
    {
        Vector2 gestureInputPos = MathHelper.ConvertInputPosToWorld(gesture);

        if (!GameGlobals.Pitch.Bounds.Contains(gestureInputPos))
            return;

        if (m_player.Team.FindClosestPlayer(gestureInputPos, false) == m_player)
        {
            return;
        }

        HandleTap(gestureInputPos, null);

        if (PlayerController.HasInstance && PlayerController.Instance.InputTimer != null)
        {
            // Handled the same way as a tap; only the input type reported to InputTimer differs.
            PlayerController.Instance.InputTimer.InputReceived(PlayerController.EInputType.Hold, Vector2.zero, 0f, 0f);
        }
    }

    protected override void HandleTap(Vector2? tappedPosition, Player player)
    {
        m_intendedReceiver = null;
        // tappedPosition must be non-null; both gesture handlers above always pass a position.
        m_passDestination = tappedPosition.Value;
        m_inputReceived = true;
    }

    protected override void DoControlledPlayerAction()
    {
        m_player.RequestPassToPoint(m_passDestination, 0f, false);
        m_player.ForcePass();

        if (OnActionTaken != null)
            OnActionTaken();

        PlayerController.Instance.InputTimer.CornerKickPerformed();
    }

    protected override void DoAIPlayerAction()
    {
        Goal opponentGoal = m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;

        Vector2 targetPosition = opponentGoal.PenaltySpot;

        // Finds up to five teammates, excluding the taker, within a radius equal to the goal area
        // width around the penalty spot.
        List<Player> candidateReceivers = m_player.Team.FindClosestPlayers(5, targetPosition, GameGlobals.Pitch.RightGoal.GoalArea.width, false, m_player, true);

        if (candidateReceivers.Count > 0)
        {
            m_passDestination = candidateReceivers.RandomElement().Physics.CurrentDesiredPosition;
        }
        else
        {
            m_passDestination = targetPosition;
        }

        // The destination is split into a unit direction and a distance, so noise can turn the
        // direction without changing how far the pass travels.
        m_passDirection = m_passDestination - m_player.Physics.CollisionPoint;

        float distance = m_passDirection.magnitude;
        m_passDirection.Normalize();

        Ball.PassApplyNoiseToBallDirection(ref m_passDirection, m_player.PassSkill, true, true, 10f);

        m_passDestination = m_player.Physics.CollisionPoint + m_passDirection * distance;

        Rect pitchBounds = GameGlobals.Pitch.Bounds;
        // If the noise pushes the point off the pitch, the pass goes to the penalty spot itself.
        if (!pitchBounds.Contains(m_passDestination))
        {
            m_passDestination = targetPosition;
        }

        m_player.RequestPassToPoint(m_passDestination, 0f, false);
        m_player.ForcePass();
    }
}
