/*
 * A ScriptableObject asset holding a shader, a vertex colour, flags and a list of named
 * parameters. Presets are loaded from a "Presets" resource folder through Redirector, either at
 * once or inside a coroutine that hands the result to a callback. Parameter lookup by name scans
 * the list and returns the first match, or null.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace TaldaRio
{
    public class ShaderPreset : ScriptableObject
    {
        public Shader PresetShader;

        public Color VertextColor;

        public bool UseDefaultShader;
        public bool ExposeMainTex;
        public List<CustomShader.CustomParam> Params = new List<CustomShader.CustomParam>();

        public bool IsDirty;

        public CustomShader.CustomParam GetCustomParam(string name)
        {
            var paramIdx = FindCustomParamIndex(name);
            // The upper-bound test guards the index even though FindCustomParamIndex only returns
            // indexes inside the list.
            if(paramIdx == -1 || paramIdx >= this.Params.Count)
            {
                return null;
            }

            return this.Params[paramIdx];
        }

        private int FindCustomParamIndex(string name)
        {
            for(var i = 0; i < this.Params.Count; i++)
            {
                // string.Equals is ordinal and case-sensitive, so "Tint" does not match "tint". A
                // parameter with a null Name throws here.
                if(this.Params[i].Name.Equals(name))
                {
                    return i;
                }
            }

            return -1;
        }
        public static ShaderPreset LoadOrNull(string preset)
        {
            // For preset "Water", the path is built from "Presets" and "Water.asset". A null
            // result passes the cast, but a non-preset asset throws InvalidCastException.
            return (ShaderPreset)Redirector.LoadResource(Utils.CombinePaths("Presets", string.Format( "{0}.asset", preset)));
        }

        /// <summary>
        /// Being an iterator, the body runs only when enumerated, for example by StartCoroutine.
        /// Until then onFinished is never called.
        /// </summary>
        public static IEnumerator LoadOrNullAsync(string preset, Action<ShaderPreset> onFinished)
        {
            var request = Redirector.LoadResourceAsync(Utils.CombinePaths("Presets", string.Format("{0}.asset", preset)));
            yield return request;
            onFinished((ShaderPreset)request.asset);
        }
	}
}
