using UnityEngine;

/// <summary>
/// The hair sprite drawn over a player. Bald players show no hair; the others get a hair material
/// coloured by the team setup, which is kept for reuse.
/// </summary>
public class UIHair : MonoBehaviour
{
	private Material m_hairMaterial = null;

	public Material HairMaterial
	{
		get { return m_hairMaterial; }
	}

	public void Setup(bool isBald, Material hairMaterial)
	{
		Renderer hairRenderer = GetComponent<Renderer>();

		if (!isBald && hairMaterial != null)
		{
			m_hairMaterial = hairMaterial;
			if (hairRenderer != null)
			{
				hairRenderer.material = hairMaterial;
			}
		}

		if (hairRenderer != null)
		{
			hairRenderer.enabled = !isBald;
		}
	}
}
