/// <summary>
/// A piece of news about a player of the player's team (a ban or an injury running out), handed
/// from PlayerDynamicInfo to the fixtures of the round it happened in.
/// </summary>
public class TeamNews
{
}
