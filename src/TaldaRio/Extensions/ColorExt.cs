using System.Globalization;
using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Colours as hex text: "RRGGBB" or "RRGGBBAA" (a leading "#" or "0x" is allowed).
    /// </summary>
    public static class ColorExt
    {
        public static string TrimHexColor(this string hex)
        {
            if (hex == null)
                return null;
            hex = hex.Trim();
            if (hex.StartsWith("#"))
                return hex.Substring(1);
            return hex.StartsWith("0x") || hex.StartsWith("0X") ? hex.Substring(2) : hex;
        }

        /// <summary>
        /// The colour written in hex, or defaultColor when the text is not one.
        /// </summary>
        public static Color32 HexToColor(this string hex, Color32 defaultColor)
        {
            hex = hex.TrimHexColor();
            uint value;
            if (hex == null || (hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                return defaultColor;
            if (hex.Length == 6)
                value = (value << 8) | 0xFF;
            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// Like HexToColor, but also takes the HTML colour names ("red", "white"...).
        /// </summary>
        public static Color32 HexToColorHTML(this string hex, Color32 defaultColor)
        {
            Color color;
            if (hex != null && !hex.StartsWith("#") && ColorUtility.TryParseHtmlString(hex, out color))
                return color;
            return hex.HexToColor(defaultColor);
        }

        /// <summary>
        /// The colour at half its brightness (opacity kept), as a pressed or disabled look.
        /// </summary>
        public static Color MakeDarker(this Color color)
        {
            return new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f, color.a);
        }

        public static string ColorToHex(this Color32 color)
        {
            return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
        }

        public static string ColorToHex(this Color color)
        {
            return ((Color32)color).ColorToHex();
        }
    }
}
