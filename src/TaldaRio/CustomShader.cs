using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Drives the material of the renderer on its object: an optional shader and a list of named
    /// float, int and color parameters, written to the material every frame after Update, so a
    /// param value changed in place shows on the next frame.
    /// </summary>
    public class CustomShader : MonoBehaviour
    {
        public enum ParamType
        {
            Float,
            Int,
            Color
        }

        [Serializable]
        public class CustomParam
        {
            public string Name;
            public ParamType Type;
            public float FloatVal;
            public int IntVal;
            public Color ColorVal;

            [NonSerialized]
            public CustomShader Owner;

            /// <summary>
            /// value is a float, an int (or enum) or a Color, after type.
            /// </summary>
            public CustomParam(string name, ParamType type, object value)
            {
                Name = name;
                Type = type;
                switch (type)
                {
                    case ParamType.Float:
                        FloatVal = Convert.ToSingle(value);
                        break;
                    case ParamType.Int:
                        IntVal = Convert.ToInt32(value);
                        break;
                    case ParamType.Color:
                        ColorVal = (Color)value;
                        break;
                }
            }

            public void SetColorVal(Color color)
            {
                ColorVal = color;
                if (Owner != null)
                {
                    Owner.Dirty = true;
                }
            }

            public CustomParam Copy()
            {
                return (CustomParam)MemberwiseClone();
            }

            public void Apply(Material material)
            {
                switch (Type)
                {
                    case ParamType.Float:
                        material.SetFloat(Name, FloatVal);
                        break;
                    case ParamType.Int:
                        // Materials keep int properties as floats.
                        material.SetFloat(Name, IntVal);
                        break;
                    case ParamType.Color:
                        material.SetColor(Name, ColorVal);
                        break;
                }
            }
        }

        public List<CustomParam> Params = new List<CustomParam>();

        [HideInInspector]
        public bool Dirty;

        Shader shader;
        Shader appliedShader;
        Material defaultMaterial;

        public Shader Shader
        {
            get { return shader; }
            set
            {
                shader = value;
                Dirty = true;
            }
        }

        void Awake()
        {
            Renderer renderer = GetComponent<Renderer>();
            if (renderer != null)
            {
                defaultMaterial = renderer.sharedMaterial;
            }
        }

        /// <summary>
        /// Replaces the param of the same name, or adds it; the returned param can be changed in
        /// place afterwards.
        /// </summary>
        public CustomParam SetParam(CustomParam param)
        {
            int index = Params.FindIndex(p => p.Name == param.Name);
            if (index >= 0)
            {
                Params[index] = param;
            }
            else
            {
                Params.Add(param);
            }
            param.Owner = this;
            Dirty = true;
            return param;
        }

        public void SetPreset(ShaderPreset preset)
        {
            Shader = preset.UseDefaultShader ? null : preset.PresetShader;
            foreach (CustomParam param in preset.Params)
            {
                SetParam(param.Copy());
            }
            UpdateShader();
        }

        public void UpdateShader()
        {
            Dirty = false;
            Renderer renderer = GetComponent<Renderer>();
            if (renderer == null)
            {
                return;
            }
            // A new shader gets a material of its own; no shader brings back the renderer's own.
            if (shader != appliedShader)
            {
                renderer.material = shader != null ? new Material(shader) : defaultMaterial;
                appliedShader = shader;
            }
            Material material = renderer.material;
            foreach (CustomParam param in Params)
            {
                param.Apply(material);
            }
        }

        void LateUpdate()
        {
            UpdateShader();
        }
    }
}
