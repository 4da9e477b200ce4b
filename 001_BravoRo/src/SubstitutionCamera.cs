/*
 * While a substitution runs, points the CameraFollowTarget on the same object at a temporary
 * object placed at the substituting team's bench in screen space, then clears and destroys that
 * target when it ends; event handlers are added on enable and removed on disable.
 */
using UnityEngine;

public class SubstitutionCamera : MonoBehaviour
{
    CameraFollowTarget m_camera;
    GameObject m_cameraTarget = null;

	void Awake ()
    {
        m_camera = GetComponent<CameraFollowTarget>();

        // Without a CameraFollowTarget the whole game object is destroyed, not only this
        // component.
        if(m_camera == null)
        {
            Debug.LogError("Error! No Camera Script found for substitution camera! - removing substitution script");
            Destroy(gameObject);
        } 
	}

    private void OnEnable()
    {
        SubstitutionManager.EventSubstitutionStart += OnSubstitutionStart;
        SubstitutionManager.EventSubstitutionDone += OnSubstitutionDone;
    }

    private void OnDisable()
    {
        SubstitutionManager.EventSubstitutionStart -= OnSubstitutionStart;
        SubstitutionManager.EventSubstitutionDone -= OnSubstitutionDone;
    }

    private void OnSubstitutionStart(Team team)
    {
        Vector3 position;

        // The player-controlled team uses the home bench; any other team uses the away bench.
        if (team == TeamManager.Instance.PlayerControlledTeam)
        {
            //Our Team
            position = GameGlobals.Pitch.HomeTeamBenchPosition;
        }
        else
        //else the other Team
        {
            position = GameGlobals.Pitch.AwayTeamBenchPosition;
        }
       
        m_cameraTarget = new GameObject();
        m_cameraTarget.name = "cameraTarget";
        m_cameraTarget.transform.localPosition = MathHelper.ConvertWorldPosToScreen(position);

        m_camera.TargetTransform = m_cameraTarget.transform;
    }

    private void OnSubstitutionDone(Team team)
    {    
        // With no target transform, the follow-action state tracks the ball again.
        m_camera.TargetTransform = null;
        Destroy(m_cameraTarget);
    }
}
