/// <summary>
/// Runs normal open play. Setup caches both teams' TeamAI components, so it must run before
/// Activate; Activate and Deactivate then switch those AIs and the PlayerController on and off. Run
/// never ends the sequence, and destroying it destroys both cached AIs.
/// </summary>
public class GameSequence : Sequence
{
    private TeamAI[] m_teamAIs = new TeamAI[2];

	public override bool Setup()
    {
        m_teamAIs[0] = TeamManager.Instance.PlayerControlledTeam.gameObject.GetComponent<TeamAI>();
        m_teamAIs[1] = TeamManager.Instance.OpponentControlledTeam.gameObject.GetComponent<TeamAI>();
		return true;
	}

	private void OnDestroy()
    {
		foreach(TeamAI ai in m_teamAIs)
		{
			Destroy(ai);
		}
	}

	public override void Activate(bool wasReactivated, SequenceParams data)
	{
		EnableComponents(true);
	}
	
	public override void Deactivate()
	{
		EnableComponents(false);
	}
	
	private void EnableComponents(bool enable)
	{
		foreach(TeamAI ai in m_teamAIs)
		{
			ai.enabled = enable;
		}

		PlayerController.Instance.enabled = enable;
	}
	
	public override bool Run()
	{
		return true;
	}
}
