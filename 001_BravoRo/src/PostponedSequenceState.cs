/// <summary>
/// A sequence put aside by the SequenceOverseer with the type and params it was started with, so
/// it can be resumed where it stopped.
/// </summary>
public class PostponedSequenceState
{
    public PostponedSequenceState(PostponableSequence sequence, ESequenceType type, SequenceParams data)
    {
        Sequence = sequence;
        Type = type;
        Params = data;
    }

    public PostponableSequence Sequence { get; private set; }
    public ESequenceType Type { get; private set; }
    public SequenceParams Params { get; private set; }
}
