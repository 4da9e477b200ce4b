using UnityEngine;

/// <summary>
/// One instruction of the tutorial checklist; its check mark shows once the step is done.
/// </summary>
public class UICheckbox : MonoBehaviour
{
    public GameObject checkMark;

    public void SetIsDone(bool isDone)
    {
        checkMark.SetActive(isDone);
    }
}
