using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Text node over the tk2dTextMesh on its object: text and color go to the mesh.
    /// </summary>
    public class Label : Node
    {
        tk2dTextMesh textMesh;

        tk2dTextMesh TextMesh
        {
            get { return textMesh ?? (textMesh = this.GetOrAddComponent<tk2dTextMesh>()); }
        }

        public string text
        {
            get { return TextMesh.text; }
            set { TextMesh.text = value; }
        }

        public Color color
        {
            get { return TextMesh.color; }
            set { TextMesh.color = value; }
        }
    }
}
