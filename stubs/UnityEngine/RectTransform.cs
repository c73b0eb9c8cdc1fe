// Stands in for Unity's RectTransform, RectTransformUtility and Canvas: layout values are kept (a prefab may give m_SizeDelta); the rect sits on the transform's position.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
	}

	public static class RectTransformUtility
	{
		// screen and world are the same plane here (see Camera)
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			if (rect == null) return false;
			Vector3 a = rect.TransformPoint(new Vector3(-rect.pivot.x * rect.sizeDelta.x, -rect.pivot.y * rect.sizeDelta.y));
			Vector3 b = rect.TransformPoint(new Vector3((1 - rect.pivot.x) * rect.sizeDelta.x, (1 - rect.pivot.y) * rect.sizeDelta.y));
			return screenPoint.x >= Mathf.Min(a.x, b.x) && screenPoint.x <= Mathf.Max(a.x, b.x) && screenPoint.y >= Mathf.Min(a.y, b.y) && screenPoint.y <= Mathf.Max(a.y, b.y);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}
}
