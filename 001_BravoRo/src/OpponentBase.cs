/// <summary>
/// A multiplayer opponent, known by an identifier of the given type (the device id on a local
/// network) and shown by its display name.
/// </summary>
public class OpponentBase
{
    public enum EIdentifierType
    {
        DeviceId
    }

    public string identifier { get; set; }
    public EIdentifierType identifierType { get; set; }
    public string displayName { get; set; }
}
