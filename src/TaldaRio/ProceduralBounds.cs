using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Bounds set by numbers rather than by renderers (a scroll view or mask area): a box of size
	/// Extense centred at Offset from the object, in its local units.
	/// </summary>
	public class ProceduralBounds : MonoBehaviour
	{
		public Vector3 Extense = new Vector3(100f, 100f, 0f);
		public Vector3 Offset;

		public Bounds GetMaxBounds()
		{
			return new Bounds(transform.TransformPoint(Offset), Vector3.Scale(Extense, transform.lossyScale));
		}
	}
}
