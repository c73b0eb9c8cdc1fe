// Stands in for Unity's device facts and settings: SystemInfo, QualitySettings, GUIUtility, TouchScreenKeyboard, ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class SystemInfo
	{
		internal static string s_Id;
		// a stable id for this player's data folder, kept next to its prefs
		public static string deviceUniqueIdentifier
		{
			get
			{
				// The id is a random one made once per data folder and then cached, where Unity
				// derives it from the device itself.
				if (s_Id != null) return s_Id;
				string file = System.IO.Path.Combine(Engine.DataPath, "device-id");
				if (!System.IO.File.Exists(file)) { System.IO.Directory.CreateDirectory(Engine.DataPath); System.IO.File.WriteAllText(file, Guid.NewGuid().ToString("N")); }
				return s_Id = System.IO.File.ReadAllText(file).Trim();
			}
		}
		/// <summary>
		/// These report fixed values whatever the host is, where Unity reads them from the device;
		/// only deviceName and processorCount come from the host.
		/// </summary>
		public static string deviceModel => "Console Player";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Handheld;
		public static string operatingSystem => "Android OS 8.0.0 / API-26";
		public static int systemMemorySize => 4096;
		public static int graphicsMemorySize => 1024;
		public static int processorCount => Environment.ProcessorCount;
		public static string processorType => "ARM64";
	}
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class GUIUtility
	{
		/// <summary>
		/// Only an in-memory string, where Unity reads and writes the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	// the on-screen keyboard: it stays open until the player types a line into it (Engine.TypeLine), which closes it as Done
	public class TouchScreenKeyboard
	{
		public enum Status { Visible, Done, Canceled, LostFocus }
		internal static TouchScreenKeyboard s_Open;
		/// <summary>
		/// Only the text is kept; the other arguments are ignored.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false) => s_Open = new TouchScreenKeyboard { text = text };
		public string text { get; set; }
		public Status status { get; private set; } = Status.Visible;
		internal static bool Type(string line)
		{
			if (s_Open == null) return false;
			s_Open.text = line;
			s_Open.status = Status.Done;
			s_Open = null;
			return true;
		}
		public bool done => status == Status.Done;
		public bool wasCanceled => status == Status.Canceled;
	}
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, Social = 9, Search = 10 }

	public static class ColorUtility
	{
		static readonly System.Collections.Generic.Dictionary<string, Color> s_Named = new System.Collections.Generic.Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
		{
			{ "red", Color.red }, { "cyan", Color.cyan }, { "blue", Color.blue }, { "darkblue", new Color(0, 0, 160 / 255f) }, { "lightblue", new Color(173 / 255f, 216 / 255f, 230 / 255f) },
			{ "purple", new Color(128 / 255f, 0, 128 / 255f) }, { "yellow", new Color(1, 1, 0) }, { "lime", Color.green }, { "fuchsia", new Color(1, 0, 1, 1) }, { "magenta", new Color(1, 0, 1, 1) },
			{ "white", Color.white }, { "silver", new Color(192 / 255f, 192 / 255f, 192 / 255f) }, { "grey", new Color(128 / 255f, 128 / 255f, 128 / 255f) }, { "gray", new Color(128 / 255f, 128 / 255f, 128 / 255f) },
			{ "black", Color.black }, { "orange", new Color(1, 165 / 255f, 0) }, { "brown", new Color(165 / 255f, 42 / 255f, 42 / 255f) }, { "maroon", new Color(128 / 255f, 0, 0) },
			{ "green", new Color(0, 128 / 255f, 0) }, { "olive", new Color(128 / 255f, 128 / 255f, 0) }, { "navy", new Color(0, 0, 128 / 255f) }, { "teal", new Color(0, 128 / 255f, 128 / 255f) }, { "aqua", Color.cyan },
		};
		// #RGB, #RRGGBB, #RGBA, #RRGGBBAA or a colour name, as Unity reads them
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = Color.black;
			if (string.IsNullOrEmpty(htmlString)) return false;
			if (htmlString[0] != '#') return s_Named.TryGetValue(htmlString, out color);
			string h = htmlString.Substring(1);
			if (h.Length == 3 || h.Length == 4) { string x = ""; foreach (char ch in h) x += new string(ch, 2); h = x; }
			if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			if (h.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
