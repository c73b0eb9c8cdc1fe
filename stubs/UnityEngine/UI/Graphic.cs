// Stands in for Unity UI's graphics (Graphic, Text, Image): they keep their text and colour and draw nothing; a raycast target takes the
// EventSystem's pointer over its rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] internal bool m_RaycastTarget = true;
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : Graphic { }
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
