/*
 * Hides every child of m_root, activates the root, then re-enables one child per end of frame, and
 * finally activates each m_lastActivate object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Loader : MonoBehaviour
{
    public Transform m_root;
    public GameObject[] m_lastActivate;
	
	System.Collections.IEnumerator Start ()
	{
        List<GameObject> children = new List<GameObject>();
        for (int i = 0; i < m_root.childCount; i++) {
            GameObject child = m_root.GetChild(i).gameObject;
            child.SetActive(false);
            children.Add(child);
        }
        // The root comes on only after its children are off, so none of them becomes active at the
        // same moment as the root.
        m_root.gameObject.SetActive(true);
        for (int i = 0; i < children.Count; i++) {
            GameObject child = children[i];
            child.SetActive(true);
            yield return new WaitForEndOfFrame();
        }
        if (m_lastActivate != null) {
            for (int i = 0, iend = m_lastActivate.Length; i < iend; i++) {
                m_lastActivate[i].SetActive(true);
            }
        }
	}
}
