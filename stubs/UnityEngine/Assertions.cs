// Stands in for Unity's UnityEngine.Assertions, which the code imports but calls nothing of.
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
