using UnityEngine;

/// <summary>
/// One entry of the tutorial checklist: its check mark shows once the step is done.
/// </summary>
public class UICheckbox : MonoBehaviour
{
    public GameObject m_checkMark;

    public void SetIsDone(bool isDone)
    {
        if (m_checkMark != null)
        {
            m_checkMark.SetActive(isDone);
        }
    }
}
