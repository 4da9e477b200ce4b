/*
 * Each frame, checks the ball position against a box built from this object's collider after
 * screen-to-world conversion. It forwards each enter and leave transition as a SendMessage call to
 * the GameObject mapped to that type.
 */
using System;
using UnityEngine;

public class TutorialTriggerBox : MonoBehaviour
{
    [Serializable]
    public class TypeTargetMapping
    {
        public EType type;
        public GameObject target;
    }

    public enum EType
    {
        Enter,
        Leave,
        Stay,
    }

    public TypeTargetMapping[] m_mappings;

    private Bounds m_bounds = new Bounds();
    private bool m_hasEntered = false;

    private void Start()
    {
        m_bounds = GetComponent<Collider>().bounds;
        // The centre comes from the local position and the size from the collider bounds, both
        // converted from screen to world units.
        m_bounds.center = MathHelper.ConvertScreenPosToWorld(transform.localPosition);
        m_bounds.size = MathHelper.ConvertScreenSizeToWorld(m_bounds.size);
    }

    private void Update()
    {
        // m_hasEntered lets through only one message per transition, not one per frame inside the
        // box.
        if (!m_hasEntered && m_bounds.Contains(Ball.Instance.Position))
        {
            m_hasEntered = true;
            OnTriggerEnter(null);
        }
        else if (m_hasEntered && !m_bounds.Contains(Ball.Instance.Position))
        {
            m_hasEntered = false;
            OnTriggerLeave(null);
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        GameObject target = GetTarget(EType.Enter);
        if (target != null)
        {
            // SendMessage logs an error when the target has no TriggerEnter method.
            target.SendMessage("TriggerEnter");
        }
    }

    private void OnTriggerLeave(Collider collider)
    {
        GameObject target = GetTarget(EType.Leave);
        if (target != null)
        {
            target.SendMessage("TriggerLeave");
        }
    }

    /// <summary>
    /// Update never calls this. Its name, like OnTriggerEnter's, matches Unity's physics trigger
    /// messages, so physics can call it.
    /// </summary>
    private void OnTriggerStay(Collider collider)
    {
        GameObject target = GetTarget(EType.Stay);
        if (target != null)
        {
            target.SendMessage("TriggerStay");
        }
    }

    private GameObject GetTarget(EType type)
    {
        // Uses the first mapping for the type, or null when there is none.
        foreach (TypeTargetMapping mapping in m_mappings)
        {
            if (mapping.type == type)
            {
                return mapping.target;
            }
        }
        return null;
    }
}
