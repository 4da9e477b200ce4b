/// <summary>
/// Marks whether a delivery is meant to be reliable or unreliable.
/// </summary>
public enum DeliveryIntent
{
    RELIABLE,
    UNRELIABLE
}
