/// <summary>
/// Message types of the connection layer. They share one id space with MPGame.EPacketType, and MPGame
/// reads UserInfo under its own EPacketType.UserInfo, so the two must keep the same id.
/// </summary>
public enum NetworkingMessageTypes
{
    RequestJoin = 100,
    UserInfo = 122
}
