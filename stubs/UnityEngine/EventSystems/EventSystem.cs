// Stands in for Unity's UnityEngine.EventSystems (EventSystem, UIBehaviour, pointer event data and handler interfaces).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => isActiveAndEnabled;
		public bool IsDestroyed() => this == null;
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		public static EventSystem current { get { s_Systems.RemoveAll(e => e == null); return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; } set { } }
		public GameObject currentSelectedGameObject { get; private set; }
		public GameObject firstSelectedGameObject { get; set; }
		public bool sendNavigationEvents { get; set; } = true;
		public int pixelDragThreshold { get; set; } = 10;
		public bool alreadySelecting => false;
		void OnEnable() { s_Systems.Add(this); }
		void OnDisable() { s_Systems.Remove(this); }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
		// no uGUI raycasts here: the pointer is over a UI object when it lies inside an active RectTransform under a Canvas
		public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
		public bool IsPointerOverGameObject(int pointerId)
		{
			foreach (Canvas c in FindObjectsOfType<Canvas>())
				foreach (UI.Graphic g in c.GetComponentsInChildren<UI.Graphic>())
					if (g.raycastTarget && g.transform is RectTransform rt && RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition)) return true;
			return false;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
		public bool used { get; private set; }
		public void Use() { used = true; }
		public GameObject selectedObject { get; set; }
	}
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public int pointerId { get; set; }
		public int clickCount { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}
