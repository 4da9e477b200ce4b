/*
 * Draws markers over players. Each frame LateUpdate picks the player to mark as controlled and the
 * current pass target, and drives three fixed indicator groups for them. Game events such as
 * injuries, cards, offside and one-two or support runs instead take a group from a pool of clones,
 * keyed by player. That group comes back either through the icon's completion callback or through
 * the matching end event. OnEnable and OnDisable add and remove every handler as a pair.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerIndicators : MonoBehaviourCached
{
    /// <summary>
    /// Serves as the controlled player's marker and also as the template that AddAvailableGroup
    /// clones for pooled event icons.
    /// </summary>
    public PlayerIndicatorGroup indicatorControlledPlayer;
    public PlayerIndicatorGroup indicatorRecieverPlayer;
    public PlayerIndicatorGroup indicatorReceiverSubAction;

    /// <summary>
    /// Available groups are inactive, while in-use groups are active and keyed by player, so a
    /// player holds at most one pooled group at a time.
    /// </summary>
    private List<PlayerIndicatorGroup> availableGroups = new List<PlayerIndicatorGroup>();
    private Dictionary<Player, PlayerIndicatorGroup> inUseGroups = new Dictionary<Player, PlayerIndicatorGroup>();

    /// <summary>
    /// Pass target kept across frames; it outlives the team's receiver while the target is still in
    /// a FirstTimePass or HeadingPass action.
    /// </summary>
    private Player lastPassTargetPlayer = null;
    /// <summary>
    /// Passed as the icon time only by ShowIconIndicator; runner icons pass -1 instead.
    /// </summary>
    public float flashTime = 3.0f;

    private void Awake()
    {
        // Pre-creates three groups; GetAvailableGroup clones more when the pool runs dry.
        AddAvailableGroup();
        AddAvailableGroup();
        AddAvailableGroup();
    }

    private void AddAvailableGroup()
    {
        PlayerIndicatorGroup indicator = Instantiate(indicatorControlledPlayer) as PlayerIndicatorGroup;
        indicator.transform.SetParent(transform);
        indicator.transform.Reset();
        indicator.gameObjectCached.SetActive(false);
        availableGroups.Add(indicator);
    }

    private PlayerIndicatorGroup GetAvailableGroup(Player player)
    {
        // A player that already holds a group gets the same one back, so a new event icon replaces
        // the old one instead of stacking a second marker.
        if (inUseGroups.ContainsKey(player))
        {
            PlayerIndicatorGroup group = inUseGroups[player];
            group.gameObjectCached.SetActive(true);
            return group;
        }

        if (availableGroups.Count == 0)
        {
            AddAvailableGroup();
        }

        PlayerIndicatorGroup availableGroup = availableGroups[availableGroups.Count - 1];
        availableGroups.RemoveAt(availableGroups.Count - 1);
        inUseGroups.Add(player, availableGroup);
        availableGroup.gameObjectCached.SetActive(true);
        return availableGroup;
    }

    private void ReturnGroup(Player player)
    {
        // Null or unknown players are logged and ignored, leaving both pools unchanged.
        if (player == null)
        {
            Debug.LogError("Got NULL player to return group for!");
            return;
        }

        PlayerIndicatorGroup group;
        bool foundGroup = inUseGroups.TryGetValue(player, out group);
        if (!foundGroup)
        {
            Debug.LogError("Failed to return group for player: " + player.name);
            return;
        }

        availableGroups.Add(group);
        inUseGroups.Remove(player);
        group.gameObjectCached.SetActive(false);
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so the selection below sees the players'
    /// final state for that frame.
    /// </summary>
    void LateUpdate()
    {
        // Without both singletons the fixed player and receiver markers are hidden and the frame
        // ends here.
        if (PlayerController.HasInstance == false || TeamManager.HasInstance == false)
        {
            indicatorControlledPlayer.Hide();
            indicatorRecieverPlayer.Hide();
            return;
        }

        Player controlledPlayer = null;
        // During any sequence only the ball holder is marked, and only if it is a PC player. In
        // open play the controlled player is used, or failing that the team's best positioned
        // player.
        if (GameSession.IsRunningAnySequence)
        {
            controlledPlayer = Ball.Instance.PlayerInPossession;

            if (controlledPlayer != null && controlledPlayer.IsPCPlayer == false)
            {
                controlledPlayer = null;
            }
        }
        else
        {
            controlledPlayer = PlayerController.Instance.ControlledPlayer;

            if (controlledPlayer == null)
            {
                controlledPlayer = TeamManager.Instance.PlayerControlledTeam.BestPositionedPlayer;
            }

            if (controlledPlayer != null)
            {
                // A player who has fallen over, or who is its own team's one-two receiver, gets no
                // controlled marker.
                if (controlledPlayer.FellOver || controlledPlayer == controlledPlayer.Team.OneTwoReceiver)
                {
                    controlledPlayer = null;
                }
            }
        }

        // The team's receiver takes precedence; the controlled player's own pass receiver is only
        // the fallback.
        Player receiverPlayer = TeamManager.Instance.PlayerControlledTeam.Receiver;
        if (receiverPlayer == null && controlledPlayer != null)
        {
            receiverPlayer = controlledPlayer.PassReceiver;
        }

        // A fresh receiver replaces the remembered target. With none, the old target is kept only
        // while it is in FirstTimePass or HeadingPass, so a player heading the ball on stays
        // marked until that action ends.
        if (receiverPlayer != null)
        {
            lastPassTargetPlayer = receiverPlayer;
        }
        else if (lastPassTargetPlayer != null)
        {
            if (lastPassTargetPlayer.ActionState != Player.EPlayerAction.FirstTimePass && lastPassTargetPlayer.ActionState != Player.EPlayerAction.HeadingPass)
            {
                lastPassTargetPlayer = null;
            }
        }

        if (lastPassTargetPlayer != null)
        {
            Vector2? passDestinationPos, targetPos = null;
            bool playerInAir = lastPassTargetPlayer.ActionState == Player.EPlayerAction.FirstTimePass || lastPassTargetPlayer.ActionState == Player.EPlayerAction.HeadingPass;

            if (playerInAir)
            {
                // With no onward receiver, the sub-action icon uses the ground-pass type and is
                // placed at the screen position of the target's pass destination.
                if (lastPassTargetPlayer.PassReceiver == null)
                {
                    targetPos = lastPassTargetPlayer.PassDestination.ConvertWorldPosToScreen();
                }

                indicatorReceiverSubAction.ShowIcon(lastPassTargetPlayer.PassReceiver, lastPassTargetPlayer.PassReceiver != null ? PlayerIndicatorGroup.EIconType.Pass : PlayerIndicatorGroup.EIconType.PassGround, 1.0f, -1f, targetPos);
            }
            else
            {
                indicatorReceiverSubAction.Hide();
            }

            // Reset so the receiver icon gets a position only when the team is passing to a point,
            // and then it points at the team's pass destination.
            targetPos = null;
            if (lastPassTargetPlayer.Team.PassToPointActive == true)
            {
                passDestinationPos = lastPassTargetPlayer.Team.PassDestination;
                targetPos = ((Vector2)passDestinationPos).ConvertWorldPosToScreen();
            }

            // An in-air target passes 0.5 rather than 1.0 as the third argument.
            indicatorRecieverPlayer.ShowIcon(lastPassTargetPlayer, lastPassTargetPlayer.Team.PassToPointActive == true ? PlayerIndicatorGroup.EIconType.PassGround : PlayerIndicatorGroup.EIconType.Pass, playerInAir ? 0.5f : 1.0f, -1f, targetPos);
        }
        else
        {
            indicatorRecieverPlayer.Hide();
            indicatorReceiverSubAction.Hide();
        }

        // A player who is also the pass target shows only the receiver marker.
        if (controlledPlayer == lastPassTargetPlayer)
            controlledPlayer = null;

        if (controlledPlayer != null)
        {
            indicatorControlledPlayer.Show(controlledPlayer);
        }
        else
        {
            indicatorControlledPlayer.Hide();
        }
    }

    /// <summary>
    /// Each subscription here needs its removal in OnDisable, otherwise a disabled component would
    /// keep being called by these events.
    /// </summary>
    private void OnEnable()
    {
        TeamAI.OnPassReceiverMissed += OnPassMissed;
        Team.EventOneTwoRunStart += OnOneTwoRunStart;
        Team.EventOneTwoRunEnd += OnOneTwoRunEnd;
        Team.EventPCPassToPointRequested += OnPCPassToPointRequested;
        Player.EventInjured += OnPlayerInjured;
        SupportRunners.OnSupportRunAll += OnSupportRunner;
        FoulCheck.EventFoulOccurred += OnFoulOccurred;
        OffsideCheck.EventOffsideOffense += OnOffsideOffense;
        PlayerController.OnPlayerSpecialAction += OnSpecialAction;
    }

    private void OnDisable()
    {
        TeamAI.OnPassReceiverMissed -= OnPassMissed;
        Team.EventOneTwoRunStart -= OnOneTwoRunStart;
        Team.EventOneTwoRunEnd -= OnOneTwoRunEnd;
        Team.EventPCPassToPointRequested -= OnPCPassToPointRequested;
        Player.EventInjured -= OnPlayerInjured;
        SupportRunners.OnSupportRunAll -= OnSupportRunner;
        FoulCheck.EventFoulOccurred -= OnFoulOccurred;
        OffsideCheck.EventOffsideOffense -= OnOffsideOffense;
        PlayerController.OnPlayerSpecialAction -= OnSpecialAction;
    }

    private void ShowIconIndicator(Player player, PlayerIndicatorGroup.EIconType iconType)
    {
        PlayerIndicatorGroup group = GetAvailableGroup(player);
        // The callback hands the group back to the pool when the timed icon ends, unlike runner
        // icons, which wait for an end event.
        group.ShowIcon(player, iconType, 1.0f, this.flashTime, null, (Player iconPlayer) =>
        {
            ReturnGroup(iconPlayer);
        });
    }

    private void OnPCPassToPointRequested(Player player, Vector2 point)
    {
    }

    private void OnSpecialAction(Player player, PlayerController.EActionType type)
    {
    }

    private void OnPassMissed(Player receiver)
    {
    }

    private void OnOneTwoRunStart(Player player)
    {
        // Runner icons pass -1 and no callback, so the group stays in use until OnOneTwoRunEnd
        // returns it.
        PlayerIndicatorGroup group = GetAvailableGroup(player);
        group.ShowIcon(player, PlayerIndicatorGroup.EIconType.Runner, 1.0f, -1f);
    }

    private void OnOneTwoRunEnd(Player player)
    {
        ReturnGroup(player);
    }

    private void OnSupportRunner(Player player, bool run)
    {
        // Only PC players get runner markers; a run ending returns the group taken when it
        // started.
        if (player.IsPCPlayer == false)
            return;

        if (run == true)
        {
            PlayerIndicatorGroup group = GetAvailableGroup(player);
            group.ShowIcon(player, PlayerIndicatorGroup.EIconType.Runner, 1.0f, -1f);
        }
        else
        {
            ReturnGroup(player);
        }
    }

    private void OnPlayerInjured(Player player)
    {
        ShowIconIndicator(player, PlayerIndicatorGroup.EIconType.Injury);
    }

    private void OnFoulOccurred(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 foulPosition)
    {
        // Fouls without a card show nothing; a yellow card shows the yellow icon and any other
        // card the red one.
        if (cardType == FoulCheck.ECardType.None)
        {
            return;
        }

        ShowIconIndicator(penalizedPlayer, cardType == FoulCheck.ECardType.YellowCard ? PlayerIndicatorGroup.EIconType.YellowCard : PlayerIndicatorGroup.EIconType.RedCard);
    }

    private void OnOffsideOffense(Player offsidePlayer, Vector2 offensePosition)
    {
        ShowIconIndicator(offsidePlayer, PlayerIndicatorGroup.EIconType.Offside);
    }
}
