/*
 * Keeps the two peers of a networked match in step by batching game events into one reliable
 * GameSync message per frame. The host hooks the ball-out, foul, half-time, clock, state and
 * shootout events and runs the session loop, while the guest replays what arrives. Each event is
 * queued in one of two ways: as a sub-packet type, whose value is read from global state only when
 * Serialize runs, or as a closure that writes a sequence trigger. Update sends whenever either
 * queue holds anything, and Serialize empties both. Sequences outside a fixed list also run a
 * ready handshake: one side waits in OnSequenceWaiting until the other side reports the section
 * through a SequenceReady sub-packet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class MPGameManager : MonoBehaviour, INetworkMessage
{
    /// <summary>
    /// Each member goes over the wire as one byte, so the declaration order fixes the values
    /// (SequenceTriggered is 0, up to Weather at 6) and must be the same on both peers.
    /// </summary>
    public enum ESubPacketType
    {
        SequenceTriggered,
        SequenceReady,
        SequenceEnd,
        GameState,
        GamePeriod,
        GameTime,
        Weather,
    }

    /// <summary>
    /// The packet id is fixed, and the setter throws so it cannot be changed.
    /// </summary>
    public short type
    {
        get { return (short)MPGame.EPacketType.GameSync; }
        set { throw new UnityException("Can't alter message type!"); }
    }

    /// <summary>
    /// The payload of these sub-packets is read from current state at send time, not when they are
    /// queued, so two entries of one type both write the same value.
    /// </summary>
    private List<ESubPacketType> packagesToSend = new List<ESubPacketType>();
    /// <summary>
    /// Each closure writes a trigger payload from the event arguments it captured. The closures are
    /// always written after every entry of packagesToSend, whatever order the events fired in.
    /// </summary>
    private List<Action<NetworkWriter>> triggeredPackages = new List<Action<NetworkWriter>>();

    /// <summary>
    /// Holds the sections the other side has reported ready. OnSequenceWaiting checks it, and it is
    /// emptied when a handshake sequence ends.
    /// </summary>
    private HashSet<int> readySequenceMap = new HashSet<int>();

    /// <summary>
    /// Holds only the latest section from OnSequenceReady, so every SequenceReady entry in one
    /// batch writes this one value.
    /// </summary>
    private int localReadySection;

    private ESequenceType readySequence, deactivatedSequence;
    /// <summary>
    /// Set by OnClientDisconnected and read by OnPreGameEnd to choose the leave message.
    /// </summary>
    private bool gotDisconnect, localDisconnect;
    /// <summary>
    /// Set when a keeper possession trigger arrives from the other side. OnSequenceActivated then
    /// makes this side report ready instead of waiting, and resets the flag after that one use.
    /// </summary>
    private bool remoteGKPossession;

    /// <summary>
    /// Read in Start, so it has to be set before Start runs. It also picks the handshake role in
    /// OnSequenceActivated and OnSequenceDeactivated.
    /// </summary>
    public bool isHost
    {
        get;
        set;
    }


    /// <summary>
    /// Only the host listens to the rule events that create triggers and registers the session's
    /// events. The guest registers only the offside event and learns the rest from packets. Both
    /// sides hook disconnects, game end, sequence start and end, remote substitutions and keeper
    /// possession.
    /// </summary>
    void Start()
    {
        if (isHost)
        {
            if (GameGlobals.BallOut != null)
            {
                GameGlobals.BallOut.EventGoalMade += OnGoalMade;
                GameGlobals.BallOut.EventCornerKick += OnCornerKick;
                GameGlobals.BallOut.EventGoalKick += OnGoalKick;
                GameGlobals.BallOut.EventThrowIn += OnThrowIn;
            }

            GameSession.OnHalfTime += OnHalfTime;
            GameSession.OnMinuteTick += OnGameTimeUpdate;
            GameSession.OnGameStateChange += OnGameStateChange;
            GameSession.OnPenaltyShootoutOverride += OnPenaltyShootout;

            FoulCheck.EventFoulOccurred += OnFoulOccurred;

            GameSession.RegisterEvents();
        }
        else
        {
            GameSession.RegisterOffsideEvent();
        }

        MPClient.OnClientDisconnectEvent += OnClientDisconnected;
        GameSession.OnGameOver += OnGameOver;
        GameSession.OnPreGameEnd += OnPreGameEnd;
        GameSession.OnGameEnded += OnGameEnded;
        GameSession.OnOvertimeCheck += OnOverTimeCheck;

        OffsideCheck.EventOffsideOffense += OnOffsideOffense;
        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;
        MPSubstitution.OnRemoteSubsRequested += OnSubsRequested;
        GKPossessionSequence.OnActivated += OnGKPossession;
    }

    /// <summary>
    /// Unsubscribes everything Start may have added for either role. Removing a handler that was
    /// never added has no effect, so the guest can run the host-only lines too.
    /// </summary>
    void OnDestroy()
    {
        if (GameGlobals.BallOut)
        {
            GameGlobals.BallOut.EventGoalMade -= OnGoalMade;
            GameGlobals.BallOut.EventCornerKick -= OnCornerKick;
            GameGlobals.BallOut.EventGoalKick -= OnGoalKick;
            GameGlobals.BallOut.EventThrowIn -= OnThrowIn;
        }

        MPClient.OnClientDisconnectEvent -= OnClientDisconnected;
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;
        GameSession.OnOvertimeCheck -= OnOverTimeCheck;
        GameSession.OnGameOver -= OnGameOver;
        GameSession.OnPreGameEnd -= OnPreGameEnd;
        GameSession.OnGameEnded -= OnGameEnded;
        GameSession.OnMinuteTick -= OnGameTimeUpdate;
        GameSession.OnHalfTime -= OnHalfTime;
        GameSession.OnGameStateChange -= OnGameStateChange;
        GameSession.OnPenaltyShootoutOverride -= OnPenaltyShootout;

        FoulCheck.EventFoulOccurred -= OnFoulOccurred;

        OffsideCheck.EventOffsideOffense -= OnOffsideOffense;
        MPSubstitution.OnRemoteSubsRequested -= OnSubsRequested;
        GKPossessionSequence.OnActivated -= OnGKPossession;
    }

    /// <summary>
    /// Records whether this side lost the connection, for the message in OnPreGameEnd, then ends
    /// the match early and ends the game.
    /// </summary>
    private void OnClientDisconnected(bool isLocal, int peerId)
    {
        gotDisconnect = true;
        localDisconnect = isLocal;
        MultiplayerMatchHandler.EndMatchPrematurely(localDisconnect);
        GameSession.EndGame(false);
    }

    /// <summary>
    /// Sending comes before the session check, so queued sub-packets still go out after the session
    /// is gone. Only the host advances the session; the guest's state, clock and period come from
    /// the GameState, GameTime and GamePeriod sub-packets.
    /// </summary>
    void Update()
    {
        if (packagesToSend.Count > 0 || triggeredPackages.Count > 0)
        {
            MPClient.Send(this, DeliveryIntent.RELIABLE);
        }

        if (!GameSession.Exists())
        {
            return;
        }
        
        if (isHost)
        {
            GameSession.Run();
        }
        
    }

    /// <summary>
    /// The minute argument is not stored. SerializeGameTime reads GameSession.GameTimeMinutes when
    /// the batch is written.
    /// </summary>
    private void OnGameTimeUpdate(int minutes)
    {
        packagesToSend.Add(ESubPacketType.GameTime);
    }

    /// <summary>
    /// Only the starts of the four periods and game over are sent to the other side; every other
    /// state stays local.
    /// </summary>
    private void OnGameStateChange(EGameState state)
    {
        if (state == EGameState.FirstPeriodStarted || state == EGameState.SecondPeriodStarted || state == EGameState.FirstOvertimePeriodStarted ||
            state == EGameState.SecondOvertimePeriodStarted || state == EGameState.GameOver)
        {
            packagesToSend.Add(ESubPacketType.GameState);
        }
    }

    private bool OnOverTimeCheck()
    {
        return false;
    }

    /// <summary>
    /// Once this handler is dropped, a disconnect after game over no longer ends the match early or
    /// changes the leave message.
    /// </summary>
    private void OnGameOver(int unused1, int unused2)
    {
        MPClient.OnClientDisconnectEvent -= OnClientDisconnected;
    }

    /// <summary>
    /// Uses the plain leave text unless a disconnect was recorded, in which case it picks the text
    /// for whichever side lost the connection. It also routes the return to the multiplayer menu.
    /// </summary>
    private string OnPreGameEnd()
    {
        string message = "Loading.Multiplayer.Leave";
        if (gotDisconnect)
        {
            message = localDisconnect ? "Loading.Multiplayer.LeaveYouLostConnection" : "Loading.Multiplayer.LeaveOpponentLostConnection";
        }

        MenuMaster.returnFromGameMenu = MenuMaster.EReturnMenu.Multiplayer;
        return SmartLocalization.LanguageManager.Instance.GetTextValue(message);
    }

    /// <summary>
    /// Any exception from reporting the match end is logged and not rethrown, so the end-of-game
    /// path goes on.
    /// </summary>
    private void OnGameEnded()
    {
        try
        {
            MultiplayerMatchHandler.EndMatch(GameSession.Stats, TeamManager.Instance.PlayerControlledTeam, TeamManager.Instance.OpponentControlledTeam);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// The wire layout is an Int32 count, then a type byte and payload for each sub-packet. For
    /// example, two queued types and one trigger give a count of 3: the two queued types in queue
    /// order, then SequenceTriggered followed by the closure's bytes. Returns false with nothing
    /// written when both queues are empty.
    /// </summary>
    public bool Serialize(NetworkWriter writer)
    {
        int totalPackageCount = packagesToSend.Count + triggeredPackages.Count;
        if (totalPackageCount == 0)
        {
            return false;
        }

        writer.Write(totalPackageCount);

        bool success = true;

        for (int i = 0; i < packagesToSend.Count; ++i)
        {
            ESubPacketType packageType = packagesToSend[i];
            writer.Write((byte)packageType);

            bool doesSerializeCorrectly = true;

            switch (packageType)
            {
                case ESubPacketType.SequenceReady:      doesSerializeCorrectly = SerializeSequenceReady(writer);    break;
                case ESubPacketType.SequenceEnd:        doesSerializeCorrectly = SerializeSequenceEnd(writer);      break;
                case ESubPacketType.GameState:          doesSerializeCorrectly = SerializeGameState(writer);        break;
                case ESubPacketType.GamePeriod:         doesSerializeCorrectly = SerializeGamePeriod(writer);       break;
                case ESubPacketType.GameTime:           doesSerializeCorrectly = SerializeGameTime(writer);         break;
                case ESubPacketType.Weather:            doesSerializeCorrectly = SerializeWeather(writer);          break;

                default:                                doesSerializeCorrectly = false;                             break;
            }

            if (!doesSerializeCorrectly)
            {
                Debug.LogError("Failed to serialize package: " + packageType);
                success = false;
            }
        }

        for (int i = 0; i < triggeredPackages.Count; ++i)
        {
            writer.Write((byte)ESubPacketType.SequenceTriggered);
            triggeredPackages[i].Invoke(writer);
        }
        
        // Both queues are cleared even when an entry failed, so a failed entry is not sent again.
        triggeredPackages.Clear();
        packagesToSend.Clear();
        return success;
    }

    private bool SerializeSequenceReady(NetworkWriter writer)
    {
        // The section goes out as one byte, which DeserializeSequenceReady reads back with
        // ReadByte.
        writer.Write((byte)localReadySection);
        return true;
    }

    private bool SerializeSequenceEnd(NetworkWriter writer)
    {
        writer.Write((byte)deactivatedSequence);
        return true;
    }

    private bool SerializeGameState(NetworkWriter writer)
    {
        writer.Write((byte)GameSession.State);
        return true;
    }

    private bool SerializeGamePeriod(NetworkWriter writer)
    {
        writer.Write((byte)GameSession.Period);
        return true;
    }

    private bool SerializeGameTime(NetworkWriter writer)
    {
        // The minutes travel as one byte, so only values from 0 to 255 arrive as sent; for
        // example, 90 is sent as 90.
        writer.Write((byte)GameSession.GameTimeMinutes);
        return true;
    }

    private bool SerializeWeather(NetworkWriter writer)
    {
        writer.Write(WeatherManager.WeatherId);
        return true;
    }

    /// <summary>
    /// Reads the Int32 count, then dispatches each sub-packet by its type byte. A sub-packet that
    /// fails is logged and turns the result false, and a count of zero also returns false.
    /// </summary>
    public bool Deserialize(NetworkReader reader)
    {
        int subPacketCount = reader.ReadInt32();
        bool toReturn = true;

        for (int i = 0; i < subPacketCount; ++i)
        {
            ESubPacketType packageType = (ESubPacketType)reader.ReadByte();
            bool doesDeserializeCorrectly = true;

            switch (packageType)
            {
                case ESubPacketType.SequenceTriggered:      doesDeserializeCorrectly = DeserializeSequenceTriggeredPacket(reader);  break;
                case ESubPacketType.SequenceReady:          doesDeserializeCorrectly = DeserializeSequenceReady(reader);            break;
                case ESubPacketType.SequenceEnd:            doesDeserializeCorrectly = DeserializeSequenceEnd(reader);              break;
                case ESubPacketType.GameState:              doesDeserializeCorrectly = DeserializeGameState(reader);                break;
                case ESubPacketType.GamePeriod:             doesDeserializeCorrectly = DeserializeGamePeriod(reader);               break;
                case ESubPacketType.GameTime:               doesDeserializeCorrectly = DeserializeGameTime(reader);                 break;
                case ESubPacketType.Weather:                doesDeserializeCorrectly = DeserializeWeather(reader);                  break;

                default:                                    doesDeserializeCorrectly = false;                                       break;
            }

            if (!doesDeserializeCorrectly)
            {
                Debug.LogError("Failed to deserialize package: " + packageType);
                toReturn = false;
            }
        }

        return subPacketCount > 0 && toReturn;
    }

    /// <summary>
    /// Re-enables the opponent's field players first: AI only for non-keepers, physics for all of
    /// them. The trigger is then replayed with true as its last argument. C# evaluates arguments
    /// left to right, so each case reads the fields in the order the matching On... closure wrote
    /// them.
    /// </summary>
    private bool DeserializeSequenceTriggeredPacket(NetworkReader reader)
    {
        List<Player> players = TeamManager.Instance.OpponentControlledTeam.AllFieldPlayers;

        foreach (Player player in players)
        {
            if (!player.IsGoalKeeper)
            {
                player.PlayerAI.enabled = true;
            }

            player.Physics.enabled = true;
        }

        try
        {
            // A type with no case reads no payload and still returns true.
            ESequenceType type = (ESequenceType)reader.ReadByte();
            switch (type)
            {
                case ESequenceType.Goal:
                    // Only the host runs the clock, so the guest takes its waiting on the ball out from the
                    // packet: a goal then ends the period here too (it ran a plain celebration and its own kick-off).
                    GameSession.IsWaitingOnBallOut = reader.ReadBoolean();
                    GameSession.TriggerGoalMade(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadInt32(), true);
                    break;

                case ESequenceType.ThrowIn:
                    GameSession.TriggerThrowIn(reader.ReadBoolean(), reader.ReadVector2(), true);
                    break;

                case ESequenceType.CornerKick:
                    GameSession.TriggerCornerKick(reader.ReadBoolean(), reader.ReadVector2(), true);
                    break;

                case ESequenceType.GoalKick:
                    GameSession.TriggerGoalKick(reader.ReadBoolean(), reader.ReadVector2(), true);
                    break;

                case ESequenceType.Foul:
                    GameSession.TriggerFoul(reader.ReadBoolean(), reader.ReadInt32(), reader.ReadInt32(), (FoulCheck.EFoulType)reader.ReadByte(), (FoulCheck.ECardType)reader.ReadByte(), (Vector3)reader.ReadVector2(), true);
                    break;

                case ESequenceType.Offside:
                    // The handler is unhooked around the replay, so an offside event raised by it
                    // is not queued and sent back.
                    OffsideCheck.EventOffsideOffense -= OnOffsideOffense;
                    GameSession.TriggerOffside(reader.ReadBoolean(), reader.ReadInt32(), (Vector3)reader.ReadVector2(), true);
                    OffsideCheck.EventOffsideOffense += OnOffsideOffense;
                    break;

                case ESequenceType.HalfTime:
                    GameSession.TriggerEndHalf();
                    break;

                case ESequenceType.PenaltyShootout:
                    // The first bool is homeTeamStarts, and the second picks the left goal when
                    // true, matching the order OnPenaltyShootout writes them.
                    GameSession.TriggerPenaltyShootout(reader.ReadBoolean(), reader.ReadBoolean() ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal);
                    break;

                case ESequenceType.GKPossessionSequence:
                    // Marks the possession as remote for OnSequenceActivated. The handler is
                    // unhooked during the replay so the trigger is not sent back.
                    remoteGKPossession = true;
                    GKPossessionSequence.OnActivated -= OnGKPossession;
                    GameSession.TriggerGKPossession(reader.ReadBoolean());
                    GKPossessionSequence.OnActivated += OnGKPossession;
                    break;
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        return false;
    }

    /// <summary>
    /// A section stays in the set until a handshake sequence ends, and the set absorbs duplicates.
    /// </summary>
    private bool DeserializeSequenceReady(NetworkReader reader)
    {
        byte section = reader.ReadByte();
        readySequenceMap.Add(section);
        return true;
    }

    /// <summary>
    /// OnSequenceDeactivated is unhooked, so ending the sequence here neither queues a SequenceEnd
    /// back nor runs its own cleanup. Returns true even when DeactivateSequence throws.
    /// </summary>
    private bool DeserializeSequenceEnd(NetworkReader reader)
    {
        ESequenceType type = (ESequenceType)reader.ReadByte();

        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;

        // Ending the running sequence here ends its handshake, as OnSequenceDeactivated does.
        if (GameSession.SequenceOverseer.GetActiveSequenceType() == type)
        {
            // Assigning null drops every handler on these delegates, not only this object's.
            Sequence.OnWaitingForReady = null;
            Sequence.OnReady = null;
            readySequenceMap.Clear();
        }

        try
        {
            GameSession.SequenceOverseer.DeactivateSequence(type);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;

        return true;
    }

    /// <summary>
    /// When the host reports GameOver, the guest runs its own game-over path; any other state is
    /// only stored.
    /// </summary>
    private bool DeserializeGameState(NetworkReader reader)
    {
        GameSession.State = (EGameState)reader.ReadByte();

        if (GameSession.State == EGameState.GameOver)
        {
            GameSession.TriggerGameOver();
        }

        return true;
    }

    private bool DeserializeGamePeriod(NetworkReader reader)
    {
        GameSession.Period = (EGamePeriod)reader.ReadByte();
        return true;
    }

    /// <summary>
    /// The seconds snap to the start of the minute: a value of 45 gives 45 minutes and 2700
    /// seconds.
    /// </summary>
    private bool DeserializeGameTime(NetworkReader reader)
    {
        byte time = reader.ReadByte();
        GameSession.GameTimeMinutes = time;
        GameSession.GameTimeSeconds = time * 60;
        return true;
    }

    private bool DeserializeGamePause(NetworkReader reader)
    {
        GameSession.IsGamePaused = reader.ReadBoolean();
        return true;
    }

    /// <summary>
    /// A failure while setting up the weather is logged, and the sub-packet still counts as read.
    /// </summary>
    private bool DeserializeWeather(NetworkReader reader)
    {
        try
        {
            WeatherManager.SetupFromId(reader.ReadInt32());
        }
        catch(Exception e)
        {
            Debug.LogError(e.ToString());
        }

        return true;
    }

    /// <summary>
    /// Runs on both sides for every sequence: opponent players are re-enabled and their nudge,
    /// slide and heading flags are cleared. Sequences in the list below skip the ready handshake.
    /// For every other sequence, the previous handlers are dropped and one role is installed: the
    /// acting host waits for the other side's ready, and the other side reports its own.
    /// </summary>
    private void OnSequenceActivated(ESequenceType type)
    {
        List<Player> players = TeamManager.Instance.OpponentControlledTeam.AllFieldPlayers;

        foreach (Player player in players)
        {
            if (!player.IsGoalKeeper)
            {
                player.PlayerAI.enabled = true;
            }

            player.Physics.enabled = true;
            player.SetNudged(false);
            player.SetSliding(false);
            player.SetIsHeading(false);
        }

        TeamManager.Instance.OpponentControlledTeam.GoalKeeper.PlayerAI.enabled = true;

        if (type == ESequenceType.Intro || type == ESequenceType.HalfTime || type == ESequenceType.Outro || type == ESequenceType.GoalCelebration ||
            type == ESequenceType.HalfEndGoalCelebration || type == ESequenceType.GameEndGoalCelebration || type == ESequenceType.Card ||
            type == ESequenceType.Foul || type == ESequenceType.Offside || type == ESequenceType.Substitution)

        {
            return;
        }

        Sequence.OnWaitingForReady = null;
        Sequence.OnReady = null;

        // Keeper possession takes its role from where it started: the side that triggered it
        // waits, and the side that replayed it reports ready. The flag is reset, so the next
        // possession counts as local unless another packet arrives.
        bool isActingAsHost = isHost;

        if (type == ESequenceType.GKPossessionSequence)
        {
            isActingAsHost = !remoteGKPossession;
            remoteGKPossession = false;
        }

        if (isActingAsHost)
        {
            Sequence.OnWaitingForReady += OnSequenceWaiting;
        }
        else
        {
            Sequence.OnReady += OnSequenceReady;
        }

        readySequence = type;
    }

    /// <summary>
    /// Returns true while the other side has not reported this section. For example, after a
    /// SequenceReady for section 2 arrives, a call with 2 returns false.
    /// </summary>
    private bool OnSequenceWaiting(int section)
    {
        return !readySequenceMap.Contains(section);
    }
    
    /// <summary>
    /// Queues a SequenceReady whose section is read at send time. A later call in the same frame
    /// overwrites the section for both entries.
    /// </summary>
    private void OnSequenceReady(int section)
    {
        localReadySection = section;
        packagesToSend.Add(ESubPacketType.SequenceReady);
    }

    /// <summary>
    /// After an Outro, AI is turned off for every field player of both teams. For handshake
    /// sequences, the handshake is torn down and the end may be reported to the other side.
    /// </summary>
    private void OnSequenceDeactivated(ESequenceType type)
    {
        if(type == ESequenceType.Outro)
        {
            List<Player> players = TeamManager.Instance.PlayerControlledTeam.AllFieldPlayers;

            foreach (Player player in players)
            {
                player.PlayerAI.enabled = false;
            }

            players = TeamManager.Instance.OpponentControlledTeam.AllFieldPlayers;

            foreach (Player player in players)
            {
                player.PlayerAI.enabled = false;
            }
        }

        if (type == ESequenceType.Intro || type == ESequenceType.HalfTime || type == ESequenceType.Outro || type == ESequenceType.GoalCelebration ||
            type == ESequenceType.HalfEndGoalCelebration || type == ESequenceType.GameEndGoalCelebration || type == ESequenceType.Card ||
            type == ESequenceType.Foul || type == ESequenceType.Offside || type == ESequenceType.Substitution)
        {
            return;
        }

        // Cleared when a handshake sequence ends here, not when the next one starts: the other side
        // may report ready for the next one while this side still runs one of its own (the host's
        // substitution before a goal kick).
        readySequenceMap.Clear();

        if (isHost)
        {
            Sequence.OnWaitingForReady -= OnSequenceWaiting;
        }
        else
        {
            Sequence.OnReady -= OnSequenceReady;
        }

        try
        {
            // Only the side whose team controls the ending sequence queues a SequenceEnd. If
            // anything here throws, it is logged and nothing is queued.
            if (GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl() == TeamManager.Instance.PlayerControlledTeam)
            {
                deactivatedSequence = type;
                packagesToSend.Add(ESubPacketType.SequenceEnd);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The closure captures the scorer and the team, but reads GameSession.IsWaitingOnBallOut only
    /// when Serialize runs. The field order must match the Goal case in
    /// DeserializeSequenceTriggeredPacket.
    /// </summary>
    private void OnGoalMade(Team scorerTeam, Player scorerPlayer)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.Goal);
            writer.Write(GameSession.IsWaitingOnBallOut);
            writer.Write(scorerTeam.IsLeftSide);
            writer.Write(scorerPlayer.Team.IsLeftSide);
            writer.Write(scorerPlayer.Info.realId);
        });
    }

    private void OnThrowIn(Team team, Vector2 position)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.ThrowIn);
            writer.Write(team.IsLeftSide);
            writer.Write(position);
        });
    }

    private void OnCornerKick(Team team, Vector2 position)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.CornerKick);
            writer.Write(team.IsLeftSide);
            writer.Write(position);
        });
    }

    /// <summary>
    /// The penalty area is not sent; the receiver gets only the side and the position.
    /// </summary>
    private void OnGoalKick(Team team, Vector2 position, Rect penaltyArea)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.GoalKick);
            writer.Write(team.IsLeftSide);
            writer.Write(position);
        });
    }

    private void OnGKPossession(Team team)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.GKPossessionSequence);
            writer.Write(team.IsLeftSide);
        });
    }

    /// <summary>
    /// The victim's team is not sent, only the penalized player's side and the ids of both players.
    /// </summary>
    private void OnFoulOccurred(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 foulPosition)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.Foul);
            writer.Write(penalizedPlayer.Team.IsLeftSide);
            writer.Write(penalizedPlayer.Info.realId);
            writer.Write(victim.Info.realId);
            writer.Write((byte)foulType);
            writer.Write((byte)cardType);
            writer.Write(foulPosition);
        });
    }

    /// <summary>
    /// Unlike the other rule events, this one is hooked on both sides, so either peer can send an
    /// offside trigger.
    /// </summary>
    private void OnOffsideOffense(Player offsidePlayer, Vector2 offensePosition)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.Offside);
            writer.Write(offsidePlayer.Team.IsLeftSide);
            writer.Write(offsidePlayer.Info.realId);
            writer.Write(offensePosition);
        });
    }

    /// <summary>
    /// The score arguments are not sent, and the trigger carries no payload.
    /// </summary>
    private void OnHalfTime(int homeTeamGoals, int awayTeamGoals)
    {
        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.HalfTime);
        });
    }

    /// <summary>
    /// The host draws both choices once, with Random.Range(0, 2) giving 0 or 1. It applies them
    /// locally and sends the same values, so both sides use the same goal and starting team.
    /// </summary>
    private void OnPenaltyShootout()
    {
        bool shootingLeft = UnityEngine.Random.Range(0, 2) == 0;
        bool homeTeamStarts = UnityEngine.Random.Range(0, 2) == 0;
        GameSession.TriggerPenaltyShootout(homeTeamStarts, shootingLeft ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal);

        triggeredPackages.Add((writer) =>
        {
            writer.Write((byte)ESequenceType.PenaltyShootout);
            writer.Write(homeTeamStarts);
            writer.Write(shootingLeft);
        });
    }

    /// <summary>
    /// Hooks the remote substitution callbacks and keeps them active until OnSubsEnded removes
    /// them. A second request before then adds each handler again, and one OnSubsEnded removes only
    /// one copy of each.
    /// </summary>
    private void OnSubsRequested()
    {
        MPSubstitution.OnRemoteSubsStarted += OnSubsStarted;
        MPSubstitution.OnRemoteSubsEnded += OnSubsEnded;
        MPSubstitution.OnSubsPerformed += OnSubsPerformed;
        SequenceOverseer.OnStopSequenceLoop += OnSubsBlockSequence;
        MPSubstitution.RemoteSubsActive = true;
    }

    private void OnSubsStarted()
    {
        // Pauses only when no local substitution is already pausing the game. Silent: the pause is
        // not sent back to the other side, whose substitution runs on.
        if (!SubstitutionManager.IsSubstitutionRequested && !SubstitutionManager.IsSubstitutionStarted)
        {
            Pause.PauseGame(false, true, true);
        }
    }

    private void OnSubsPerformed(Team team, Player fieldPlayer, Player benchedPlayer)
    {

    }

    private void OnSubsBlockSequence()
    {

    }

    /// <summary>
    /// Resumes and hides the popup only when the game is still paused.
    /// </summary>
    private void OnSubsEnded()
    {
        if (Pause.IsGamePaused())
        {
            Pause.ResumeGame(false, null, true);
            UIPopup.GetPopup().Hide();
        }
        
        SequenceOverseer.OnStopSequenceLoop -= OnSubsBlockSequence;
        MPSubstitution.OnRemoteSubsStarted -= OnSubsStarted;
        MPSubstitution.OnRemoteSubsEnded -= OnSubsEnded;
        MPSubstitution.OnSubsPerformed -= OnSubsPerformed;
        MPSubstitution.RemoteSubsActive = false;
    }

    public static float gameTimeRealMinutes { get; set; }
}
