/*
 * Holds a list of sounds and returns a random one, logging an error and returning null when the
 * list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundGroup : MonoBehaviour
{
    public List<PlayableSoundObject> sounds;
    public List<PlayableSoundObject> Sounds
    {
        get { return sounds; }
    }

    public PlayableSoundObject GetRandomSound()
    {
        if( sounds.Count == 0 )
        {
            Debug.LogError( "No sounds in group!" );
            return null;
        }

        return sounds.RandomElement();
    }
}
