/*
 * Plays the chosen menu sound each time its game object is enabled.
 */
using UnityEngine;

public class PlayMenuSound : MonoBehaviour
{
    public MenuSounds.ESound soundToPlay;

    void OnEnable()
    {
        MenuSounds.Play(soundToPlay);
    }
}
