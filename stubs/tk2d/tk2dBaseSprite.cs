// Stands in for 2D Toolkit's tk2dBaseSprite: a sprite of a collection keeping its sprite id, colour and scale; its renderer gets the sprite's bounds.
using System;
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] protected Color _color = Color.white;
	[SerializeField] protected Vector3 _scale = Vector3.one;
	[SerializeField] protected int _spriteId;

	public event Action OnSpriteChanged;

	public tk2dSpriteCollectionData Collection { get { return collection; } set { collection = value; Changed(); } }
	/// <summary>
	/// The setter only stores the colour; in tk2d it also recolours the sprite's mesh, so a change
	/// here shows nowhere but in this value.
	/// </summary>
	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; UpdateBounds(); } }
	public int SortingOrder { get { return Rend.sortingOrder; } set { Rend.sortingOrder = value; } }

	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			var defs = collection == null ? null : collection.inst.spriteDefinitions;
			return defs != null && _spriteId >= 0 && _spriteId < defs.Length ? defs[_spriteId] : null;
		}
	}

	public void SetSprite(int newSpriteId) { _spriteId = newSpriteId; Changed(); }

	public bool SetSprite(string spriteName)
	{
		int id = collection == null ? -1 : collection.GetSpriteIdByName(spriteName, -1);
		if (id == -1) Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
		else SetSprite(id);
		return id != -1;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId) { collection = newCollection; SetSprite(newSpriteId); }

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName) { collection = newCollection; return SetSprite(spriteName); }

	// The sprite's bounds in its own space.
	public virtual Bounds GetBounds()
	{
		var def = CurrentSprite;
		if (def == null || def.boundsData == null || def.boundsData.Length < 2) return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 c = def.boundsData[0], s = def.boundsData[1];
		return new Bounds(Vector3.Scale(c, _scale), new Vector3(s.x * Mathf.Abs(_scale.x), s.y * Mathf.Abs(_scale.y), s.z * Mathf.Abs(_scale.z)));
	}

	Renderer Rend => RendererOf(this);

	protected void Changed() { UpdateBounds(); OnSpriteChanged?.Invoke(); }

	protected void UpdateBounds() { SetBounds(Rend, GetBounds()); }

	// A tk2d object draws through a MeshRenderer on its own object, added when missing.
	internal static Renderer RendererOf(Component c) { var r = c.GetComponent<Renderer>(); return r ? r : c.gameObject.AddComponent<MeshRenderer>(); }

	internal static void SetBounds(Renderer r, Bounds local)
	{
		Transform t = r.transform;
		r.bounds = new Bounds(t.TransformPoint(local.center), Vector3.Scale(local.size, t.lossyScale));
	}

	protected virtual void Awake() { UpdateBounds(); }
}
