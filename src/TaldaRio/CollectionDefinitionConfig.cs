/*
 * Asset that stores tk2d sprite definitions, one texture and a shader name. At runtime it builds a
 * transient sprite collection from them. Each call to CreateCollectionData makes a new GameObject
 * under the given parent, a new material and a collection component wired to them.
 */
using UnityEngine;

namespace TaldaRio
{
	public class CollectionDefinitionConfig : ScrtiptableAsset<CollectionDefinitionConfig>
	{
		public const string ASSET_NAME = "definition.asset";

		[SerializeField]
		public tk2dSpriteDefinition[] Definitions;

		[SerializeField]
		public Texture Texture;

		[SerializeField]
		public string ShaderName = "tk2d/BlendVertexColor";

		/// <summary>
		/// parent must be non-null, because its transform is dereferenced. The new object is named
		/// "SpriteCollection_" plus collectionName.
		/// </summary>
		public tk2dSpriteCollectionData CreateCollectionData(string collectionName, GameObject parent)
		{
			var go = new GameObject("SpriteCollection_" + collectionName);
			go.transform.parent = parent.transform;
			
            var collection = go.AddComponent<tk2dSpriteCollectionData>();
            collection.Transient = true;
            collection.version = 3;

            var elem = tk2dSpriteCollectionSize.ForTk2dCamera();

            // Scale values come from the tk2d camera sizing, not from the texture.
            collection.invOrthoSize = 1.0f / elem.OrthoSize;
            collection.halfTargetHeight = elem.TargetHeight * 0.5f;
            collection.premultipliedAlpha = false;

            // A new Material is created per call, and the single texture is both its main texture
            // and the collection's only texture.
            collection.material = new Material(Shader.Find(ShaderName));
            collection.material.mainTexture = Texture;   
            collection.materials = new Material[] { collection.material };
            collection.textures = new Texture[] { Texture };

            // Random.Range with int arguments excludes the maximum, so the key lies in 0 to
            // int.MaxValue - 1.
            collection.buildKey = Random.Range(0, int.MaxValue);

            collection.spriteDefinitions = new tk2dSpriteDefinition[Definitions.Length];

            for (int i = 0; i < Definitions.Length; i++)
            {
                collection.spriteDefinitions[i] = Definitions[i];
            }

            // Every definition is pointed at this call's material, so all sprites render with the
            // shader named in ShaderName.
            foreach (var def in collection.spriteDefinitions)
            {
                def.material = collection.material;
            }

            return collection;
		}
	}
}
