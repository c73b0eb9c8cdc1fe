/*
 * Holds a major.minor.patch version, built from three numbers or parsed from dotted text, and
 * turns it into one integer for ordering or into text.
 */
using System;

namespace TaldaRio
{
    /// <summary>
    /// Semantic version (major.minor.patch).
    /// </summary>
    public class SemVer
    {
        public static readonly SemVer Unknown = new SemVer(0, 0, 0);

        public readonly int Major;
        public readonly int Minor;
        public readonly int Patch;

        public SemVer(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        /// <summary>
        /// Parses "1.2.3" (missing or non-numeric parts count as 0).
        /// </summary>
        public SemVer(string version)
        {
            var parts = (version ?? "").Split('.');
            Major = Part(parts, 0);
            Minor = Part(parts, 1);
            Patch = Part(parts, 2);
        }

        private static int Part(string[] parts, int i)
        {
            int v;
            // An index past the end, or text that TryParse rejects, yields 0, so "1.x" gives Minor
            // 0; parts beyond the third are never read.
            return parts.Length > i && int.TryParse(parts[i].Trim(), out v) ? v : 0;
        }

        /// <summary>
        /// Version as one comparable number: 1.2.3 is 10203.
        /// </summary>
        public int ToVersionInt()
        {
            return Major * 10000 + Minor * 100 + Patch;
        }

        public override string ToString()
        {
            // This is a reference comparison: only the shared Unknown instance prints "unknown",
            // while a separately built 0.0.0 prints "0.0.0".
            return this == Unknown ? "unknown" : Major + "." + Minor + "." + Patch;
        }
    }
}
