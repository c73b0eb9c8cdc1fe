// Stands in for Unity's UnityEngine.EventSystems (EventSystem, UIBehaviour): the EventSystem passes the pointer to uGUI as Unity's input
// module does: a press and a release over the same Button (the first up from the topmost raycast-target Graphic under the pointer, the
// last drawn) click it when it is interactable; the game's own input chain handles the rest.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		Button m_Pressed;

		void Update()
		{
			if (Input.GetMouseButtonDown(0)) m_Pressed = Hit(Input.mousePosition);
			if (!Input.GetMouseButtonUp(0)) return;
			Button pressed = m_Pressed;
			m_Pressed = null;
			if (pressed && pressed == Hit(Input.mousePosition) && pressed.isActiveAndEnabled && pressed.interactable) pressed.onClick.Invoke();
		}

		// graphics draw in hierarchy order, roots in turn, so the last one under the point is on top
		static Button Hit(Vector2 at)
		{
			Graphic top = null;
			foreach (GameObject root in Engine.RootObjects)
				foreach (Graphic g in root.GetComponentsInChildren<Graphic>())
					if (g.enabled && g.m_RaycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.transform as RectTransform, at)) top = g;
			for (Transform t = top ? top.transform : null; t != null; t = t.parent)
				foreach (Button b in t.GetComponents<Button>())
					if (b.enabled) return b;
			return null;
		}
	}
}
