// Stands in for 2D Toolkit's tk2dTextMesh: keeps the text, colour and layout the game sets; its renderer gets the text's estimated bounds.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	// No font data is shipped: a line is taken as LineHeight units tall and a character as half that wide.
	const float LineHeight = 32, CharWidth = LineHeight / 2;

	[SerializeField] string _text = "";
	[SerializeField] Color _color = Color.white;
	[SerializeField] Vector3 _scale = Vector3.one;
	[SerializeField] TextAnchor _anchor = TextAnchor.LowerLeft;
	[SerializeField] int _maxChars = 16;
	[SerializeField] int _wordWrapWidth;

	public string text { get { return _text; } set { _text = value; Commit(); } }
	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; Commit(); } }
	public TextAnchor anchor { get { return _anchor; } set { _anchor = value; Commit(); } }
	public int maxChars { get { return _maxChars; } set { _maxChars = value; Commit(); } }
	public int wordWrapWidth { get { return _wordWrapWidth; } set { _wordWrapWidth = value; Commit(); } }
	public int SortingOrder { get { return Rend.sortingOrder; } set { Rend.sortingOrder = value; } }

	Renderer Rend => tk2dBaseSprite.RendererOf(this);

	public void Commit() { tk2dBaseSprite.SetBounds(Rend, GetEstimatedMeshBoundsForString(_text)); }

	void Awake() { Commit(); }

	// The bounds (in the mesh's own space) that str would take, at most maxChars characters, wrapped at wordWrapWidth.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		str = str ?? "";
		if (str.Length > _maxChars) str = str.Substring(0, _maxChars);
		int perLine = _wordWrapWidth > 0 ? Mathf.Max(1, (int)(_wordWrapWidth / CharWidth)) : int.MaxValue;
		int lines = 0, longest = 0;
		foreach (string line in str.Split('\n'))
		{
			lines += 1 + Mathf.Max(0, line.Length - 1) / perLine;
			longest = Mathf.Max(longest, Mathf.Min(line.Length, perLine));
		}
		float w = longest * CharWidth * _scale.x, h = lines * LineHeight * _scale.y;
		int a = (int)_anchor;
		Vector3 min = new Vector3(-w * (a % 3) * 0.5f, -h * (2 - a / 3) * 0.5f, 0);
		return new Bounds(min + new Vector3(w, h, 0) * 0.5f, new Vector3(Mathf.Abs(w), Mathf.Abs(h), 0));
	}
}
