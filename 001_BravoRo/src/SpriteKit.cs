using System;
using UnityEngine;

/// <summary>
/// The art of one kit: the body texture with its palette, the sprite collection and the player
/// animations drawn with it. The name is the key teams refer to the kit by.
/// </summary>
[Serializable]
public class SpriteKit
{
	public string name;
	public Texture m_bodyTexture;
	public Texture2D m_palette;
	public tk2dSpriteCollectionData m_spriteCollection;
	public tk2dSpriteAnimation m_animationLib;

	public Texture BodyTexture { get { return m_bodyTexture; } }
	public Texture2D Palette { get { return m_palette; } }
	public tk2dSpriteCollectionData SpriteCollection { get { return m_spriteCollection; } }
	public tk2dSpriteAnimation AnimationLib { get { return m_animationLib; } }
}
