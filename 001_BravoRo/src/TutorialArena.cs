/*
 * On Awake, destroys every listed object, drops the list, and passes the collider's bounds to the
 * pitch as its arena bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialArena : MonoBehaviour
{
    public BoxCollider m_completeBounds;
    public UIPitch m_pitch;

    public List<GameObject> m_objectsToDestroy = new List<GameObject>();

    void Awake()
    {
        foreach (GameObject obj in m_objectsToDestroy)
        {
            Destroy(obj);
        }

        m_objectsToDestroy = null;

        m_pitch.SetArenaBounds(m_completeBounds.bounds);
    }
}
