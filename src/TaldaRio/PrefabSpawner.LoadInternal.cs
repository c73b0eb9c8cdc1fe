/*
 * Runs loader with a callback that hands the GameObject it receives to onFinished through the
 * SafeInvoke extension.
 */
using TaldaRio.Extensions;
using System;
using UnityEngine;

namespace TaldaRio
{
	public partial class PrefabSpawner
	{
		private static void LoadInternal(Func<Action<GameObject>, GameObject> loader, StringAssetRef assetRef, Action<GameObject> onFinished = null)
		{
			loader(delegate(GameObject template)
			{
				onFinished.SafeInvoke<GameObject>(template);
			});
		}
	}
}
