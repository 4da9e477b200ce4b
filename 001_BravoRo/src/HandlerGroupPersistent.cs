/*
 * Keeps the first instance's game object alive across scene loads, and in Awake immediately
 * destroys the whole object of any later duplicate.
 */
using UnityEngine;

public class HandlerGroupPersistent : MonoBehaviour
{
    static HandlerGroupPersistent groupInstance = null;

    void Awake()
    {
        if (groupInstance == null)
        {
            groupInstance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }
}
