// Stands in for Unity's UnityEngine.EventSystems (EventSystem, UIBehaviour): no uGUI event processing here; the game's own input chain handles taps.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour { }
}
