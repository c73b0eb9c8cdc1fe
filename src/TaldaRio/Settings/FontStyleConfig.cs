/*
 * Hashable font style with a foreground and a shadow color, each bound to a key and a default
 * string through HashableField.
 */
using System;
using TaldaRio.Events;
using UnityEngine;

namespace TaldaRio.Settings
{
    [Serializable]
    [Name("font_style")]
    public class FontStyleConfig : Hashable
    {
        [HashableField("font_color", "FFFFFFFF", "FontColor"), Tooltip("Foreground color of the font")]
        public Color FontColor = Color.white;

        [HashableField("shadow_color", "7F7F7FFF", "ShadowColor"), Tooltip("Shadow color of the font")]
        public Color ShadowColor = Color.gray;
    }
}
