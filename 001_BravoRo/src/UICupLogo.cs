/*
 * Each time it is enabled, shows the sprite mapped to the selected cup type. If no mapping
 * matches, Find returns null and reading data throws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class UICupLogo : MonoBehaviour
{
    [Serializable]
    public class LogoTypeMapping : DataMapping<CareerGlobals.ECupType, Sprite>
    {
    }

    public Image image;
    public List<LogoTypeMapping> mappings;

    void OnEnable()
    {
        this.image.sprite = this.mappings.Find(m => m.key == CareerGlobals.SelectedCupType).data;
    }
}
