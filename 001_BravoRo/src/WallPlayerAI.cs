/*
 * Holds a wall player at its spot facing the kick. Setup raises its height radius by the wall
 * height boost and keeps the regular AI on and collisions off while it walks in; WaitInWall swaps
 * those two settings once it is in place. DisperseAndDestroy counts down the disperse delay each
 * frame and then destroys the component, whose OnDestroy restores the original height.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Tells a player to stand in a position until a given disperse time
/// </summary>
public class WallPlayerAI : TemporaryPlayerAI
{
	private Vector2 m_lookAtPosition = Vector2.zero;
	private float m_disperseDelay = 0f;
	private float m_postKickTimer;
    private float m_heightRadius;

	public WallPlayerAI()
	{
	}

	public void Setup( Player player, Vector2 targetPosition, Vector2 lookAtPos, float disperseDelay )
	{
		base.Setup( player, targetPosition );
		m_lookAtPosition = lookAtPos;

        m_player.Physics.SetDesiredPosition( targetPosition, false );
        m_heightRadius = player.Physics.CurrentHeightRadius;
        player.Physics.SetPlayerHeight( 0f, m_heightRadius + GameSettings.Current.wallHeightBoost );
        GetComponent<PlayerAI>().enabled = true;
		GetComponent<CollisionBehaviour>().enabled = false;

		m_disperseDelay = disperseDelay;
	}

    protected override void OnDestroy()
    {
        m_player.Physics.SetPlayerHeight( 0f, m_heightRadius );
        base.OnDestroy();
    }

	public override bool Run()
	{
        m_player.Physics.UpdateFacingDirection( m_lookAtPosition );
		return base.Run();
	}

	public void WaitInWall()
	{
		GetComponent<PlayerAI> ().enabled = false;
		GetComponent<CollisionBehaviour>().enabled = true;
	}

	public void DisperseAndDestroy()
	{
		m_postKickTimer = m_disperseDelay;
		StartCoroutine (WaitForDisperse ());
    }

	private IEnumerator WaitForDisperse()
	{
		while( m_postKickTimer > 0f )
		{
			m_postKickTimer -= Time.deltaTime;
			// Counting down with Time.deltaTime once per frame means a 0.5 s delay lasts about 30
			// frames at 60 fps.
			yield return new WaitForEndOfFrame();
		}

		Destroy( this );
	}
}
