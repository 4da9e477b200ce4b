using UnityEngine;

/// <summary>
/// MonoBehaviour that caches its game object and rect transform.
/// </summary>
public class MonoBehaviourCached : MonoBehaviour
{
	private GameObject m_gameObjectCached = null;
	private RectTransform m_rectTransform = null;

	public GameObject gameObjectCached
	{
		get
		{
			if (m_gameObjectCached == null)
			{
				m_gameObjectCached = gameObject;
			}
			return m_gameObjectCached;
		}
	}

	public RectTransform rectTransform
	{
		get
		{
			if (m_rectTransform == null)
			{
				m_rectTransform = GetComponent<RectTransform>();
			}
			return m_rectTransform;
		}
	}
}
