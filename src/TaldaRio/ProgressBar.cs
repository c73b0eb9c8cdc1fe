using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Bar drawn by a progress shader (as Slider and the level bar use): "_Alpha" is the filled part
    /// (0..1), "_FirstColor" the fill and "_SecondColor" the background.
    /// </summary>
    public class ProgressBar : Node
    {
        CustomShader customShader;
        float defaultProgress;

        CustomShader Shader
        {
            get { return customShader ?? (customShader = GetComponentInChildren<CustomShader>() ?? this.GetOrAddComponent<CustomShader>()); }
        }

        public float DefaultProgress
        {
            get { return defaultProgress; }
            set
            {
                defaultProgress = value;
                SetProgress(value);
            }
        }

        public void SetProgress(float progress)
        {
            Shader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, progress));
        }

        public void SetFillColor(Color color)
        {
            Shader.SetParam(new CustomShader.CustomParam("_FirstColor", CustomShader.ParamType.Color, color));
        }

        public void SetBackColor(Color color)
        {
            Shader.SetParam(new CustomShader.CustomParam("_SecondColor", CustomShader.ParamType.Color, color));
        }
    }
}
