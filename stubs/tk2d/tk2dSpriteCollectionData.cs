// Stand-in for 2D Toolkit (tk2d): tk2dSpriteCollectionData and tk2dSpriteDefinition, the sprite sizes the bounds come from.
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
}

[Serializable]
public class tk2dSpriteDefinition
{
    // Blank placeholder for missing art: a plain sprite of this size, centred on its origin.
    public static readonly tk2dSpriteDefinition Placeholder = new tk2dSpriteDefinition();

    public string name = string.Empty;

    // As in tk2d: [0] is the centre and [1] the size of the sprite's local bounds.
    public Vector3[] boundsData = new Vector3[] { Vector3.zero, new Vector3(32f, 32f, 0f) };
}
