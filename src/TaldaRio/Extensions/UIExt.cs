/*
 * Returns a tk2d sprite collection name cut before its last '@'; names without '@' come back
 * whole.
 */
using TaldaRio.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TaldaRio.Extensions
{
	public static class UIExt
	{
		public static string GetBaseName(this tk2dSpriteCollectionData col) {
			var atIdx = col.spriteCollectionName.LastIndexOf('@');
			return atIdx == -1 ? col.spriteCollectionName : col.spriteCollectionName.Substring(0, atIdx);
		}
	}
}
