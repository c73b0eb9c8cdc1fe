// Stands in for Unity UI's VerticalLayoutGroup: after the frame's updates it stacks its active children from its top edge downward,
// centred, m_Spacing apart, as Unity's layout rebuild does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : UIBehaviour
	{
		[SerializeField] float m_Spacing;

		void LateUpdate()
		{
			RectTransform rect = (RectTransform)transform;
			float y = (1 - rect.pivot.y) * rect.sizeDelta.y;
			foreach (Transform child in transform)
				if (child.gameObject.activeSelf && child is RectTransform r)
				{
					r.anchoredPosition = new Vector2(0, y - (1 - r.pivot.y) * r.sizeDelta.y);
					y -= r.sizeDelta.y + m_Spacing;
				}
		}
	}
}
