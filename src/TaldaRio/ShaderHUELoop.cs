/*
 * Cycles a hue shift on the node's CustomShader every frame and pins saturation while the loop is
 * on. OnAwake creates the two shader parameters and registers the node for updates, OnUpdate
 * advances the hue, and SetActiveLoop switches the cycling on or off at any time.
 */
using UnityEngine;

namespace TaldaRio
{
    public class ShaderHUELoop : Node
    {
        private bool activeLoop = false;

        public bool ActivateOnAwake;
        private CustomShader.CustomParam hueShiftShaderParam;
        private CustomShader.CustomParam satShaderParam;

        public float SpeedHueShiftParam = 90f; // hue360d/s

        public float SatParamCalled = 3f;

        protected override void OnAwake()
        {
            base.OnAwake();
            activeLoop = ActivateOnAwake;

            CustomShader uiShader = GetComponent<CustomShader>();
            if (uiShader != null)
            {
                // The shader parameter objects are kept so that OnUpdate can change their values
                // directly; without a CustomShader both stay null and OnUpdate does nothing.
                hueShiftShaderParam = uiShader.SetParam(new CustomShader.CustomParam("_HueShift", CustomShader.ParamType.Float, 0f));
                satShaderParam = uiShader.SetParam(new CustomShader.CustomParam("_Sat", CustomShader.ParamType.Float, 1f));
            }

            GameController.RegisterUpdateCallbackPriotity(this);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (activeLoop)
            {
                if (hueShiftShaderParam != null && satShaderParam != null)
                {
                    // For example, at 90 per second with a 0.1 s frame and a current hue of 355,
                    // this gives 364, which wraps to 4.
                    float tmpHue = SpeedHueShiftParam * Time.deltaTime + hueShiftShaderParam.FloatVal;
                    hueShiftShaderParam.FloatVal = tmpHue >= 360f ? tmpHue - 360 : tmpHue;
                    satShaderParam.FloatVal = SatParamCalled;
                }
            }
        }

        public void SetActiveLoop(bool active)
        {
            activeLoop = active;
        }
    }
}
