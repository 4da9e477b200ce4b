/*
 * Manages a team's fixed pool of support-run slots. It picks field players to run ahead of a
 * supported player, drives them to their targets and releases them. Setup sizes the pool and
 * subscribes to sequence events. Run must be called every frame to move runners and tick slot
 * cooldowns. DoSupportFor tries to start one new run, subject to timing, a free slot, player
 * filters and random rolls. Corner kicks and throw-ins switch to a custom mode that picks the
 * closest runner, while other sequences pause runs until the sequence ends. OnSupportRun and the
 * static OnSupportRunAll report each run's start (true) and end (false).
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class SupportRunners
{
    public class RunnerSlot
    {
        /// <summary>
        /// Cooldown, set to supportRunSlotCooldown when the slot is filled. It only counts down
        /// while the slot is empty, and the slot is reusable once it reaches 0 or below.
        /// </summary>
        public float timer;
        public Player player;
        public Vector2 target = Vector2.zero;
        /// <summary>
        /// The runner's desired position before the run; it is restored on release only in custom
        /// sequences.
        /// </summary>
        public Vector2 start = Vector2.zero;
    }

    public Action<Player, bool> OnSupportRun;
    public static Action<Player, bool> OnSupportRunAll = null;

    private Vector2 m_mainTarget = Vector2.zero;
    private Team m_team;
    private List<RunnerSlot> m_slots;
    private Player m_playerBeingSupported;
    /// <summary>
    /// While true, DoSupportFor refuses to start runs. It is set by Setup and by non-custom
    /// sequences, and cleared only when a sequence deactivates.
    /// </summary>
    private bool m_isWaiting;
    private bool m_isForCustomSequence;
    /// <summary>
    /// Realtime timestamp before which DoSupportFor will not start another run.
    /// </summary>
    private float m_nextRunAtTime;

    public SupportRunners() {}

    public void Setup(Team team)
    {
        int num = 0;

        if (team.IsPlayerControlled)
        {
            // Player-controlled teams take their slot count from the skill-based settings, which
            // may be 0. AI teams always get at least one slot.
            num = GameSettings.Current.GetNumSupportSlots(team.Info.GetTeam11SkillLevel(true));
        }
        else
        {
            num = Mathf.Max(1, team.Info.numSupportSlots);
        }

        if (num == 0)
        {
            // With no slots, Run, ClearAllSlots and GetFirstAvailableSlot all exit early. The team
            // reference and event subscriptions are also never set.
            m_slots = null;
            return;
        }
        
        m_team = team;
        m_slots = new List<RunnerSlot>(num);
        // The penalty spot of the goal this side attacks; only its y value is used, as the forward
        // line for runs.
        m_mainTarget = team.IsLeftSide ? GameGlobals.Pitch.RightGoal.PenaltySpot : GameGlobals.Pitch.LeftGoal.PenaltySpot;

        for (int i = 0; i < num; i++)
        {
            m_slots.Add(new RunnerSlot());
        }

        m_isWaiting = true;
        m_nextRunAtTime = Time.realtimeSinceStartup + GameSettings.Current.supportRunInitialDelay;

        // Removing the handlers before adding them keeps a repeated Setup from subscribing twice.
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivate;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivate;
        SequenceOverseer.OnSequenceActivated += OnSequenceActivate;
        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivate;
    }

    public void Run()
    {
        if (m_slots == null)
        {
            return;
        }

        // The supported player is forgotten as soon as they lose the ball.
        if (m_playerBeingSupported != null && Ball.Instance.PlayerInPossession != m_playerBeingSupported)
        {
            m_playerBeingSupported = null;
        }

        foreach (RunnerSlot slot in m_slots)
        {
            if (slot.player != null)
            {
                // A runner is released when they become the pass receiver, when the user takes
                // control of them, or when RunTowardsDesiredPosition returns false.
                if (slot.player.IsReceivingPass || PlayerController.Instance.ControlledPlayer == slot.player)
                {
                    FreeSlot(slot);
                }
                else
                {
                    slot.player.Physics.SetDesiredPosition(slot.target);

                    if (!slot.player.Physics.RunTowardsDesiredPosition())
                    {
                        FreeSlot(slot);
                    }
                }
            }
            else if (slot.timer > 0f)
            {
                slot.timer -= Time.deltaTime;
            }
        }
    }

    public bool DoSupportFor(Player playerBeingSupported)
    {
        // Runs start only after a sequence has deactivated and the spacing delay from the previous
        // run has passed.
        if (m_isWaiting || Time.realtimeSinceStartup < m_nextRunAtTime)
        {
            return false;
        }

        RunnerSlot slot = GetFirstAvailableSlot();
        if (slot == null)
        {
            return false;
        }

        GameSettings.Settings settings = GameSettings.Current;
        bool isLeftSide = m_team.IsLeftSide;
        Vector2 targetPos = playerBeingSupported.Physics.Position;
        var validFieldPlayers = new List<Player>();
        float supportRunMaxScanDistanceBackward = settings.supportRunMaxScanDistanceBackward;
        float supportRunMaxScanDistanceForward = settings.supportRunMaxScanDistanceForward;
        
        Player pcPlayer = PlayerController.Instance.ControlledPlayer;
        for (int i = 0; i < m_team.FieldPlayers.Count; i++)
        {
            Player fieldPlayer = m_team.FieldPlayers[i];
            if (fieldPlayer == pcPlayer || fieldPlayer == playerBeingSupported)
            {
                continue;
            }

            // If this is the "general" type of support run, only allow certain positions to run.
            if (!m_isForCustomSequence && !IsPositionAllowed(fieldPlayer.Info.DynamicInfo.CurrentPosition))
            {
                continue;
            }

            if (m_slots.Find(s => s.player == fieldPlayer) != null)
            {
                continue;
            }

            PlayerMovement fieldPlayerMovement = fieldPlayer.Physics;
            // Players at or beyond the offside line are skipped. The left side attacks toward +y,
            // so for that side y >= OffsideLine is excluded.
            if (isLeftSide && fieldPlayerMovement.Position.y >= m_team.OffsideLine ||
                !isLeftSide && fieldPlayerMovement.Position.y <= m_team.OffsideLine)
            {
                continue;
            }

            // Only run forward if the "general" run..
            if (!m_isForCustomSequence)
            {
                // The two general-run checks keep candidates within a y window around the
                // supported player. Example: left side, target y=40, backward 10, forward 15
                // accepts y from 30 to 55.
                if (isLeftSide && fieldPlayerMovement.Position.y + supportRunMaxScanDistanceBackward < targetPos.y ||
                    !isLeftSide && fieldPlayerMovement.Position.y - supportRunMaxScanDistanceBackward > targetPos.y)
                {
                    continue;
                }
            }

            // Don't add support run to players too far ahead of the target.
            if (!m_isForCustomSequence)
            {
                if (isLeftSide && fieldPlayerMovement.Position.y - supportRunMaxScanDistanceForward > targetPos.y ||
                    !isLeftSide && fieldPlayerMovement.Position.y + supportRunMaxScanDistanceForward < targetPos.y)
                {
                    continue;
                }
            }

            if (IsTooCloseToOtherRunners(fieldPlayer))
            {
                continue;
            }

            validFieldPlayers.Add(fieldPlayer);
        }

        if (validFieldPlayers.Count == 0)
        {
            return false;
        }

        Player runner = null;

        // If custom sequence select closest.
        if (m_isForCustomSequence)
        {
            float closest = float.MaxValue;
            float dist = 0f;
            foreach (Player vfp in validFieldPlayers)
            {
                dist = (targetPos - vfp.Physics.Position).sqrMagnitude;
                if (dist < closest)
                {
                    runner = vfp;
                    closest = dist;
                }
            }
        }
        else
        {
            // General runs pick a random valid player; custom runs above pick the one closest by
            // squared distance.
            runner = validFieldPlayers[UnityEngine.Random.Range(0, validFieldPlayers.Count)];
        }

        // Even with a runner chosen, the run only starts if a random roll falls at or under the
        // mentality-based probability.
        if (runner == null || StatCalculationsHelper.CalculateSupportRunProbability(playerBeingSupported.Mentality, settings.supportRunSkillRollMin) < UnityEngine.Random.Range(0f, 1f))
        {
            return false;
        }

        float supportRunMinRunnerDistance = settings.supportRunMinRunnerDistance;
        float supportRunMaxRunnerDistance = settings.supportRunMaxRunnerDistance;

        // The run aims straight up-field at the runner's own x and the attacking penalty spot's y.
        Vector2 runTarget = new Vector2(runner.Physics.Position.x, m_mainTarget.y);
        Vector2 target = runTarget - targetPos;
        // The run length is random between the min and max settings, capped by the distance from
        // the supported player to that point.
        float runDistance = Mathf.Min(UnityEngine.Random.Range(supportRunMinRunnerDistance, supportRunMaxRunnerDistance), target.magnitude);

        // The direction from the runner is rotated by a random angle up to the position's limit,
        // with a random sign. A run whose end point falls outside the pitch bounds is dropped.
        float angle = UnityEngine.Random.Range(0f, settings.GetSupportRunAngle(runner.DynamicInfo.CurrentPosition)) * ((UnityEngine.Random.Range(0f, 1f) < 0.5f) ? -1 : 1);
        target = (runTarget - runner.Physics.Position);
        Vector2 dir = target.Rotate(angle).normalized;

        runTarget = runner.Physics.Position + dir * runDistance;

        if (GameGlobals.Pitch.Bounds.Contains(runTarget))
        {
            FillSlot(runner, runTarget);

            if (m_isForCustomSequence)
            {
                m_nextRunAtTime = Time.realtimeSinceStartup + 1;
            }
            else
            {
                // General runs are spaced by (runners - 1) intervals. Example: the first runner
                // gives no delay, and a third runner with an interval of 2 gives 4 seconds.
                float afterThisRunTimer = Mathf.Max(0, GetNumRunners() - 1) * GameSettings.Current.supportRunSlotUpdateInterval;
                m_nextRunAtTime = Time.realtimeSinceStartup + afterThisRunTimer;
            }

            m_playerBeingSupported = playerBeingSupported;

            return true;
        }

        return false;
    }

    private bool IsPositionAllowed(EFormationPosition position)
    {
        switch (position)
        {
            case EFormationPosition.LB:
            case EFormationPosition.LCB:
            case EFormationPosition.CB:
            case EFormationPosition.RCB:
            case EFormationPosition.RB:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the first slot whose timer is at or below 0, matching GetFirstAvailableSlot, so it
    /// succeeds whenever DoSupportFor found a slot.
    /// </summary>
    private bool FillSlot(Player player, Vector2 target)
    {
        foreach (RunnerSlot slot in m_slots)
        {
            if (slot.timer <= 0f)
            {
                player.IsDoingSupportRun = true;
                slot.player = player;
                slot.target = target;
                slot.start = player.Physics.CurrentDesiredPosition;
                slot.timer = GameSettings.Current.supportRunSlotCooldown;

                if (OnSupportRun != null)
                {
                    OnSupportRun(slot.player, true);
                }

                if(OnSupportRunAll != null)
                {
                    OnSupportRunAll(slot.player, true);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Empty slots are ignored. The slot's timer is not touched here, so a freed slot starts its
    /// cooldown countdown in Run.
    /// </summary>
    private void FreeSlot(RunnerSlot slot)
    {
        if (slot.player == null)
        {
            return;
        }

        if(OnSupportRun != null)
        {
            OnSupportRun(slot.player, false);
        }

        if(OnSupportRunAll != null)
        {
            OnSupportRunAll(slot.player, false);
        }

        if (m_isForCustomSequence)
        {
            slot.player.Physics.SetDesiredPosition(slot.start, false);
        }

        slot.player.IsDoingSupportRun = false;
        slot.player = null;
    }

    public void ClearAllSlots(bool useCooldown)
    {
        if (m_slots == null)
        {
            return;
        }

        foreach (RunnerSlot slot in m_slots)
        {
            FreeSlot(slot);

            // Without cooldown, timers are zeroed so every slot is reusable at once.
            if (!useCooldown)
            {
                slot.timer = 0f;
            }

        }
    }

    private RunnerSlot GetFirstAvailableSlot()
    {
        if (m_slots == null)
        {
            return null;
        }

        foreach (RunnerSlot slot in m_slots)
        {
            if (slot.timer <= 0f)
            {
                return slot;
            }
        }

        return null;
    }

    private int GetNumRunners()
    {
        int num = 0;
        foreach (RunnerSlot slot in m_slots)
        {
            if (slot.player != null)
            {
                num++;
            }
        }

        return num;
    }

    private bool IsTooCloseToOtherRunners(Player player)
    {
        // Compares squared distances so no square root is needed per runner.
        float minDistSq = Mathf.Pow(GameSettings.Current.supportRunMinDistanceToRunners, 2);

        foreach (RunnerSlot slot in m_slots)
        {
            if (slot.player != null)
            {
                if ((slot.player.Physics.Position - player.Physics.Position).sqrMagnitude <= minDistSq)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void OnSequenceActivate(ESequenceType type)
    {
        ClearAllSlots(false);

        // Only corner kicks and throw-ins allow runs during the sequence, one second after it
        // starts. Other sequences block runs until deactivation.
        m_isForCustomSequence = type == ESequenceType.CornerKick || type == ESequenceType.ThrowIn;

        if (m_isForCustomSequence)
        {
            m_nextRunAtTime = Time.realtimeSinceStartup + 1f;
        }
        else
        {
            m_isWaiting = true;
        }
    }

    private void OnSequenceDeactivate(ESequenceType type)
    {
        m_nextRunAtTime = Time.realtimeSinceStartup + GameSettings.Current.supportRunInitialDelay;
        m_isWaiting = false;
        m_isForCustomSequence = false;
    }
}
