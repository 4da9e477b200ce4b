/*
 * Toggles a target object's active state on each OnClick call; an unset target defaults to this
 * component's own object.
 */
using UnityEngine;

public class GameObjectEnabler : MonoBehaviour
{
    public GameObject m_target;
	
	// Use this for initialization
	void Awake()
    {
        if (m_target == null) {
            m_target = this.gameObject;
        }
	}
    
    void OnClick() {
        if (m_target != null) {
            m_target.SetActive(!m_target.activeSelf);
        }
    }
}
