/*
 * Adds an "_AlphaCutoff" float parameter alongside the base stencil parameter, clamps AlphaCutOff
 * into 0..1, and creates the parameter only on the first call.
 */
using UnityEngine;

namespace TaldaRio.UI.Shaders
{

    public class StencilSurface : StencilShader
    {
        public float AlphaCutOff = 0;
        protected CustomShader.CustomParam alphaCutOffParam;

        public override void UpdateCustomParams()
        {
            base.UpdateCustomParams();
            AlphaCutOff = Mathf.Clamp01(AlphaCutOff);
            if (alphaCutOffParam == null)
            {
                alphaCutOffParam = shader.SetParam(new CustomShader.CustomParam("_AlphaCutoff", CustomShader.ParamType.Float, AlphaCutOff));
            }

            alphaCutOffParam.FloatVal = AlphaCutOff;
        }
    }
}
