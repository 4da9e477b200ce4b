/// <summary>
/// Data handed to a sequence when it starts; each sequence casts it to the params it expects.
/// </summary>
public class SequenceParams
{
}
