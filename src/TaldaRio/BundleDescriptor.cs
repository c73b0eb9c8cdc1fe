/*
 * Serialized lists of a bundle's assets, one list per asset type, with one lookup per type. Each
 * Find method returns the first non-null entry in list order whose name matches ignoring case, or
 * null when none matches. When names repeat, the earlier entry wins.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class BundleDescriptor : MonoBehaviour
	{
		public string Prefix = string.Empty;
		
		public List<GameObject> Prefabs;
		public List<AudioClip> Audios;
		public List<AnimationClip> Animations;
		public List<TextAsset> TextAssets;
		public List<ScriptableObject> Scriptables;
		public List<Material> Materials;
		public List<Texture> Textures;

		public bool GenerateCopyOnBuild;	
		
		/// <summary>
		/// A property, so Unity does not serialize it. It holds a value only when set at runtime.
		/// </summary>
		public tk2dSpriteCollectionData EmptyCollection { get; set; }

		public GameObject FindPrefab(string itemName)
		{
			// List.Find throws if the list itself is null. Null elements are skipped by the
			// lambda, so they never cause an error.
			return Prefabs.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}

		public AudioClip FindAudio(string itemName)
		{
			return Audios.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}
		
		public AnimationClip FindAnimation(string itemName)
		{
			return Animations.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}

		public TextAsset FindTextAsset(string itemName)
		{
			return TextAssets.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}

		public ScriptableObject FindScriptable(string itemName)
		{
			return Scriptables.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}

		public Texture FindTexture(string itemName)
		{
			return Textures.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}

		public Material FindMaterial(string itemName)
		{
			return Materials.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
		}
	}
}
