/*
 * Plays menu sounds by enum through a static entry point that uses the inspector mappings of the
 * last instance to wake. Click sounds are throttled to one per half second, and a string hook maps
 * button names to click or back-click sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuSounds : MonoBehaviour
{
    private static MenuSounds s_instance = null;

    public enum ESound
    {
        Unset,
        Click,
        ClickBack,
        Incident,
        ShopMakePurchase,
        ShopEnergyItemDrink,
        ShopEnergyItemPills,
        ShopEnergyItemMassage,
        ShopEnergyItemIcebath,
        ShopEnergyItemHorse,
        ShopEnergyItemHawaii,
        ShopCoachAccountant,
        ShopCoachSkills, 
        ShopCoachFitness,
        ReceiveCash,
        ReceiveExperience,
        LevelUp,
        ShopPurchasePlayer,
        EnergyUp
    }

    [Serializable]
    public class SoundMapping
    {
        public ESound type;
        public PlayableSoundObject sound;
        public SoundGroup group;
    }

    public List<SoundMapping> mappings = new List<SoundMapping>();
    private float lastClickSoundPlayedAt = 0.0f;

    private void Awake()
    {
        // The last MenuSounds to wake becomes the global instance; calls made before any Awake are
        // ignored.
        s_instance = this;
    }

    public static void Play(ESound soundType)
    {
        if (s_instance == null)
        {
            return;
        }

        if (soundType == ESound.Click)
        {
            // Example: a click at 3.0 is recorded, one at 3.4 is dropped (3.5 >= 3.4), and one at
            // 3.6 plays. Only Click is throttled, not ClickBack.
            if (s_instance.lastClickSoundPlayedAt + 0.5f >= Time.realtimeSinceStartup)
            {
                return;
            }

            s_instance.lastClickSoundPlayedAt = Time.realtimeSinceStartup;
        }

        // When several mappings share a type, the first one wins.
        SoundMapping mapping = s_instance.mappings.Find((m) => m.type == soundType);
        if (mapping == null)
        {
            Debug.LogWarning("Couldn't find sound for type: " + soundType);
            return;
        }
        
        // A non-empty group takes precedence over the single sound.
        if (mapping.group != null && mapping.group.sounds.Count > 0)
        {
            mapping.group.GetRandomSound().PlaySound();
        }
        else if (mapping.sound != null)
        {
            mapping.sound.PlaySound();
        }
        else
        {
            Debug.LogWarning("No sound mapped for type: " + soundType);
        }
    }

    // string based indexing for non-centralized hook.
    public static void PlayButtonSound(string name)
    {
        name = name.ToLower();
        if (!name.Contains("button"))
        {
            return;
        }

        // Example: "BackButton" lowercases to "backbutton", contains both words, and plays
        // ClickBack.
        Play(name.Contains("back") ? ESound.ClickBack : ESound.Click);
    }
}
