/*
 * Builds banks from AnimBundle components on prefabs loaded as resources, picking the resource
 * folder by whether TFlags is a game-bank flag type, with a synchronous and a callback-based
 * loader.
 */
using System;
using TaldaRio.Extensions;
using TaldaRio.Helpers;
using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;

namespace TaldaRio
{
	public abstract class AnimationBankFromResourceBundle<T, TFlags> : AnimationBankBundle<T> where T : AnimationBankBundle<T> where TFlags : AnimationBankFlags
	{

		private static bool IsGameBank()
		{
			return ReflectionHelpers.IsAssignableFromX(typeof(IGameBank), typeof(TFlags));
		}

		protected static string GetResourcePath(string resourceName)
		{
			// Example: resourceName "Hero" gives "<folder>/Animations/Hero", where the folder
			// comes from GetResourceFolder called with true unless TFlags counts as a game bank.
			return $"{ProjectSettings.GetResourceFolder(!IsGameBank())}/Animations/{resourceName}";
		}

		public AnimationBankFromResourceBundle(AnimBundle bundle) : base(bundle)
		{
		}

		/// <summary>
		/// Create an animation bank from a resource
		/// </summary>
		/// <param name="resourceName"></param>
		/// <returns></returns>
		public static T CreateOrNull(string resourceName)
		{
			GameObject animationResource = Redirector.LoadResource<GameObject>(GetResourcePath(resourceName));
			// A missing prefab, or one without an AnimBundle component, yields null instead of
			// throwing.
			var bundle = animationResource ? animationResource.GetComponent(typeof(AnimBundle)) as AnimBundle : null;

			if (bundle != null)
			{
				return CreateOrNull(bundle);
			}

			return null;
		}

		public static void CreateOrNullAsync(string resourceName, Action<T> onFinished)
		{
			Redirector.LoadResourceAsync(GetResourcePath(resourceName), (GameObject bundlePrefab) =>
			{
				var bundle = bundlePrefab ? bundlePrefab.GetComponent(typeof(AnimBundle)) as AnimBundle : null;

				// If no AnimBundle is found, onFinished is not called at all.
				if (bundle != null)
				{
					onFinished(CreateOrNull(bundle));
				}
			});
		}
	}
}
