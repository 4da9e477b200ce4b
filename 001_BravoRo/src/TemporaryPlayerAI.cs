using UnityEngine;

/// <summary>
/// Base class for all temporary controllers of players (e.g. don't move, pass etc. ) 
/// </summary>
public class TemporaryPlayerAI : MonoBehaviour
{
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }

	public Player Player
	{
		get { return m_player; }
	}

	protected Player m_player;
	protected bool m_playerControlledTeam;
	protected Vector2 m_targetPosition = Vector2.zero;
	protected Vector2 m_targetDirection = Vector2.zero;

	/// <summary>
	/// Takes over the player by switching off his PlayerAI. OnDestroy turns it back on.
	/// </summary>
	public virtual void Setup( Player player, Vector2 targetPosition )
	{
		m_player = player;
		(player.GetComponent<PlayerAI>()).enabled = false;

		SetTargetPosition( targetPosition );
		// When the AI plays the human's team, this controller treats that team as computer
		// controlled.
		m_playerControlledTeam = TeamManager.HasInstance && TeamManager.Instance.IsPlayerUnderAIControl() ?
			false : player.IsPCPlayer;
	}

	public virtual void SetTargetPosition( Vector2 targetPosition )
	{
		m_targetPosition = targetPosition;
		m_targetDirection = ( targetPosition - m_player.Physics.CollisionPoint ).normalized;
	}

	protected virtual void Update()
	{
	}

	public virtual bool Run()
	{
		if( m_player.Physics.Move( m_targetPosition - m_player.Physics.CollisionPoint ) )
		{
			return true;
		}
		else
		{
			m_player.Stop();					//if we reached our destination, stop the player
			return false;
		}
	}

	public virtual bool WaitForAction()
	{
		return false;
	}

    protected virtual void OnDestroy()
    {
        if (!TeamManager.HasInstance)
        {
            return;
        }

        // Reactivate ai
        if( TeamManager.HasInstance )
        {
            // If the AI team is set inactive, its outfield players stay without AI after the set
            // piece ends; goalkeepers and human-side players always get theirs back. After full time
            // none does, the outro walks them off (a wall that dispersed after the outro had taken the
            // players over turned their AI back on: they never walked off, the outro never ended).
            if( (TeamManager.Instance.InactivateAITeam && !m_player.IsPCPlayer && !m_player.IsGoalKeeper) || (GameSession.Exists() && GameSession.State == EGameState.GameOver) )
            {
                m_player.PlayerAI.enabled = false;
            }
            else
            {
                m_player.PlayerAI.enabled = true;
            }
        }
    }
}
