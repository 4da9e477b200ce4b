/*
 * Points the tk2dSprite at a kit's sprite collection, then sets sprite 0 and restores the earlier
 * sprite id, keeping the same frame.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSprite))]
public class StaticPlayer : MonoBehaviour
{
	private tk2dSprite m_sprite;

	public void UpdateVisuals(SpriteKit spriteKit)
	{
		if (m_sprite == null)
			m_sprite = GetComponent<tk2dSprite>();

		var currentId = m_sprite.spriteId;

		m_sprite.Collection = spriteKit.SpriteCollection;

		// unload sprite
		m_sprite.SetSprite(0);

		// reload sprite
		m_sprite.SetSprite(currentId);
	}
}
