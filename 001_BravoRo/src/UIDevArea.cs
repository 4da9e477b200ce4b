/*
 * Removes its own GameObject, with everything under it, as soon as it wakes.
 */
using UnityEngine;

public class UIDevArea : MonoBehaviour
{	
	void Awake()
	{
		Destroy(gameObject);
	}
}
