// Stands in for the Spine runtime's Skeleton (its colour's alpha) and the AtlasPage and MeshGenerator types named by the project's Spine interfaces.
namespace Spine
{
	public class Skeleton
	{
		public float A = 1;
	}

	public class AtlasPage { }
}

namespace Spine.Unity
{
	public class MeshGenerator { }
}
