// Stands in for 2D Toolkit's sprite collection (tk2dSpriteCollectionData, tk2dSpriteDefinition, tk2dSpriteCollectionSize).
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions;
	public string spriteCollectionName;
	public Material material;
	public Material[] materials;
	public Texture[] textures;
	public int version;
	public int buildKey;
	public bool premultipliedAlpha;
	public float invOrthoSize = 1;
	public float halfTargetHeight = 1;
	bool m_Blank;

	public bool Transient { get; set; }
	public tk2dSpriteCollectionData inst => this;

	public int GetSpriteIdByName(string name) => GetSpriteIdByName(name, 0);

	// A collection that came with no definitions (its art is not shipped) takes each name asked for as a new blank sprite.
	public int GetSpriteIdByName(string name, int defaultValue)
	{
		if (spriteDefinitions == null || spriteDefinitions.Length == 0) m_Blank = true;
		for (int i = 0; spriteDefinitions != null && i < spriteDefinitions.Length; i++)
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
		if (!m_Blank || name == null) return defaultValue;
		int id = spriteDefinitions == null ? 0 : spriteDefinitions.Length;
		Array.Resize(ref spriteDefinitions, id + 1);
		spriteDefinitions[id] = new tk2dSpriteDefinition { name = name, material = material };
		return id;
	}
}

[Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	public Vector3[] boundsData = { Vector3.zero, Vector3.zero };
	public Material material;
}

// The size that collections are built for; for a tk2dCamera one unit is one pixel.
public class tk2dSpriteCollectionSize
{
	public float OrthoSize { get; private set; }
	public float TargetHeight { get; private set; }
	public static tk2dSpriteCollectionSize ForTk2dCamera() => new tk2dSpriteCollectionSize { OrthoSize = 0.5f, TargetHeight = 1 };
}
