// Stands in for Unity's UnityEngine.Vector4 (four floats).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector4
	{
		public float x, y, z, w;
	}
}
