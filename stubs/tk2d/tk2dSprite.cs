// Stand-in for 2D Toolkit (tk2d): tk2dBaseSprite and tk2dSprite (sprite id, collection, sorting order, bounds).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField]
    private tk2dSpriteCollectionData collection;
    [SerializeField]
    private int _spriteId;
    [SerializeField]
    private int m_sortingOrder;

    public tk2dSpriteCollectionData Collection
    {
        get { return collection; }
        set { collection = value; }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set { _spriteId = value; }
    }

    public int SortingOrder
    {
        get { return m_sortingOrder; }
        set { m_sortingOrder = value; }
    }

    public void SetSprite(int newSpriteId)
    {
        // Only the id changes here; tk2d's SetSprite also rebuilds the mesh.
        spriteId = newSpriteId;
    }

    internal void SetSprite(tk2dSpriteCollectionData collection, int newSpriteId)
    {
        if (collection != null)
        {
            Collection = collection;
        }
        spriteId = newSpriteId;
    }

    /// <summary>
    /// Local bounds of the current sprite; a missing collection or id gives the placeholder.
    /// </summary>
    public Bounds GetBounds()
    {
        tk2dSpriteDefinition definition = tk2dSpriteDefinition.Placeholder;
        if (Collection != null && Collection.spriteDefinitions != null && spriteId >= 0 && spriteId < Collection.spriteDefinitions.Length
            && Collection.spriteDefinitions[spriteId] != null && Collection.spriteDefinitions[spriteId].boundsData != null)
        {
            definition = Collection.spriteDefinitions[spriteId];
        }
        // Returned unscaled here; tk2d scales these bounds by the sprite's scale.
        return new Bounds(definition.boundsData[0], definition.boundsData[1]);
    }
}

public class tk2dSprite : tk2dBaseSprite
{
    public bool DisregardMaterialUpdate;
}
