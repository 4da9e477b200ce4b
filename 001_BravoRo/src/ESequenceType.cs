/// <summary>
/// Every sequence the SequenceOverseer can run. Sent over the network as a byte.
/// </summary>
public enum ESequenceType
{
    Intro,
    KickOff,
    HalfTime,
    Outro,
    Goal,
    GoalCelebration,
    HalfEndGoalCelebration,
    GameEndGoalCelebration,
    DrawGameEndGoalCelebration,
    ThrowIn,
    GoalKick,
    CornerKick,
    FreeKick,
    PenaltyShot,
    PenaltyShootout,
    Foul,
    Card,
    Offside,
    Substitution,
    GKPossessionSequence,
    TutorialFreePlay,
    TutorialTakeControl
}
