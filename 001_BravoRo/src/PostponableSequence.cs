/// <summary>
/// A sequence that another one may interrupt while m_postponable is set: it is put aside and
/// resumed once the interrupting sequence is done.
/// </summary>
public class PostponableSequence : Sequence
{
    public virtual PostponedSequenceState PostponeSequence()
    {
        return new PostponedSequenceState(this, ActiveType, ActiveParams);
    }

    public virtual void ResumeSequence()
    {
    }
}
