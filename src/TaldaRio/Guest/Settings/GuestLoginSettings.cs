/*
 * Holds the "guest_login" settings group and exposes each field through a static property that
 * reads the singleton Instance. Deserailize sorts the configured UI hooks into one list per hook
 * type. FindHook matches a widget's path against one of those lists and caches each hit in a
 * lookup table keyed by path. The guest-button and auto-login A/B checks split devices by whether
 * the numeric device id is odd.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Settings;
using TaldaRio.Extensions;
using UnityEngine;
using System.Text.RegularExpressions;

namespace TaldaRio.Guest.Settings
{
	public class GuestLoginSettingsChangedEvent:BaseSettingsChangedEvent<GuestLoginSettings>
	{
		public GuestLoginSettingsChangedEvent (string name, GuestLoginSettings value) : base (name, value)
		{
		}
	}


	[System.Serializable]
	[Name ("guest_login")]
	[Setting(false)]
	public class GuestLoginSettings: SettingsGroup<GuestLoginSettings, GuestLoginSettingsChangedEvent>
	{
		[HashableField("hooks", null, "Hooks")]
		[SerializeField]
		private GuestLoginUIHook[] hooks;

		[HashableField("enable_additional_providers", true, "EnableAdditionalProviders")]
		[SerializeField]
		bool enableAdditionalProviders = true;

		[HashableField("enable_guest_button_abtest", false, "EnableGuestButtonABTest")]
		[SerializeField]
		private bool enableGuestButtonABTest = false;

		[HashableField("chat_available", false, "ChatAvailable")]
		[SerializeField]
		private bool isChatAvailable = false;

		[HashableField("show_initial_login_confirmation", true, "ShowInitialLoginConfirmation")]
		[SerializeField]
		bool showInitialLoginConfirmation = true;
		[HashableField("auto_login_with_guest", false, "AutoLoginWithGuest")]
		[SerializeField]
		bool autoLoginWithGuest = false;
		[HashableField("auto_login_with_guest_ABTest", false, "AutoLoginWithGuestABTest")]
		[SerializeField]
		bool autoLoginWithGuestABTest = false;
		[HashableField("login_scene_background_name", null, "LoginSceneBackgroundName")]
		[SerializeField]
		private string loginSceneBackgroundName = null;

		/// <summary>
		/// These lists are rebuilt by Deserailize. Each LUT maps a widget path to the first hook
		/// that matched it.
		/// </summary>
		private List<GuestLoginUIHook> buttonRestrictedList = new List<GuestLoginUIHook>();
		private Dictionary<string, GuestLoginUIHook> buttonRestrictedLUT = new Dictionary<string, GuestLoginUIHook>();

		private List<GuestLoginUIHook> activateWidgetList = new List<GuestLoginUIHook>();
		private Dictionary<string, GuestLoginUIHook> activateWidgetLUT = new Dictionary<string, GuestLoginUIHook>();

		public GuestLoginSettings ()
		{
		}

		public static GuestLoginUIHook[] Hooks
		{
			get {
				return Instance.hooks;
			}
		}

		public static bool EnableAdditionalProviders
		{
			get {
				return Instance.enableAdditionalProviders;
			}
		}

		public static bool EnableGuestButtonABTest
		{
			get
			{
				return Instance.enableGuestButtonABTest;
			}
		}

		public static bool IsChatAvailable
        {
			get
            {
				return Instance.isChatAvailable;
            }
        }

		public static bool ShowInitialLoginConfirmation
		{
			get {
				return Instance.showInitialLoginConfirmation;
			}
		}

		public static bool AutoLoginWithGuest
		{
			get {
				return Instance.autoLoginWithGuest;
			}
		}

		public static bool AutoLoginWithGuestABTest
		{
			get {
				return Instance.autoLoginWithGuestABTest;
			}
		}

		public static string LoginSceneBackgroundName
		{
			get
			{
				return Instance.loginSceneBackgroundName;
			}
		}

		/// <summary>
		/// Returns null when there is no Instance. A cached path is answered from the LUT.
		/// Otherwise hooks are tried in list order and the first match is cached. Paths with no
		/// match are not cached, so they are scanned again on every call.
		/// </summary>
		public static GuestLoginUIHook FindHook(Widget widget, GuestUIHookType type)
		{
			var i = Instance;

			if (i != null)
			{
				var path = widget.Path;

				List<GuestLoginUIHook> hooks = null;
				Dictionary<string, GuestLoginUIHook> LUT = null;

				switch (type)
				{
					case GuestUIHookType.ButtonRestricted:
						hooks = i.buttonRestrictedList;
						LUT = i.buttonRestrictedLUT;
						break;

					case GuestUIHookType.ActivateWidget:
						hooks = i.activateWidgetList;
						LUT = i.activateWidgetLUT;
						break;
				}

				if (LUT.ContainsKey(path))
				{
					return LUT[path];
				}

				foreach (var hook in hooks)
				{
					if (hook.IsMatch(path))
					{
						LUT[path] = hook;
						return hook;
					}
				}
			}

			return null;
		}

		public static bool IsButtonPermitted(Button button)
		{
			// A button is blocked as soon as any ButtonRestricted hook matches its path.
			return FindHook(button, GuestUIHookType.ButtonRestricted) == null;
		}

		public static bool IsWidgetEnabled(Widget widget)
		{
			var hook = FindHook(widget, GuestUIHookType.ActivateWidget);
			// A widget is enabled when no ActivateWidget hook matches it, or when the matching
			// hook has Active set.
			return hook == null ||hook.Active;
        }

        public static bool IsGuestButtonEnabled()
        {
			int id = -1;
			// The button is hidden only when the test is on, review mode is off, there is no guest
			// token, and the device id parses to a positive odd number. Example: id 7 hides the
			// button, while id 8 or an id that does not parse shows it.
			return !EnableGuestButtonABTest ||
			       GameClient.IsReviewMode ||
						  StringUtils.IsValid(TalsavikConnection.CurrentGuestInfo.Token) ||
					!int.TryParse(DeviceIdentification.TalsaVikDeviceId, out id) || id <= 0 || id % 2 == 0;
        }

        public static bool IsAutoLoginWithGuest()
        {
			return AutoLoginWithGuest || (AutoLoginWithGuestABTest && ABTestIsDeviceA());
        }

        public static bool ABTestIsDeviceA()
        {
            int id = -1;
            // A failed parse leaves id at 0, which falls outside group A. Example: "15" is in
            // group A and "abc" is not.
            int.TryParse(DeviceIdentification.TalsaVikDeviceId, out id);
            return id > 0 && id % 2 != 0;
        }

        public override void Deserailize (Hashtable hash)
		{
			base.Deserailize (hash);

			// Lists and caches are cleared first, so hooks and cached matches from earlier data do
			// not survive a reload.
			buttonRestrictedList.Clear();
			buttonRestrictedLUT.Clear();
			activateWidgetList.Clear();
			activateWidgetLUT.Clear();

			foreach (var hook in hooks)
			{
				AddHook(hook);
			}
		}

		private void AddHook(GuestLoginUIHook hook)
		{
			// Hooks of any other type are not added to either list.
			switch (hook.HookType)
			{
				case GuestUIHookType.ButtonRestricted:
					buttonRestrictedList.AddUnique(hook);
					break;

				case GuestUIHookType.ActivateWidget:
					activateWidgetList.AddUnique(hook);
					break;
			}
		}
	}

	/// <summary>
	/// A configured path pattern tied to one hook type. Its matcher is built from the pattern when
	/// the hook is read from a hash.
	/// </summary>
	[System.Serializable]
	public class GuestLoginUIHook:Hashable
	{
		[HashableField("path", null, "Path")]
		[SerializeField]
		private string path;

		private Regex matcher;

		public string Path
		{
			get { return path; }
		}

		[HashableField("hookType", null, "HookType")]
		[SerializeField]
		private GuestUIHookType hookType;

		public GuestUIHookType HookType
		{
			get { return hookType;}
		}

		[Tooltip("For ActivateWidget: Sets the state of a widget")]
		[HashableField("active", true, "Active")]
		[SerializeField]
		private bool active = true;

		public bool Active
		{
			get { return active; }
		}

		public override void FromHash(Hashtable hash, bool dataOnly=false)
		{
			base.FromHash(hash, dataOnly);
			// The pattern is matched without regard to case.
			matcher = new Wildcard(path, RegexOptions.IgnoreCase);
		}

		public bool IsMatch(string input)
		{
			return matcher.IsMatch(input);
		}

		public override bool Equals(object other)
		{
			// Against a Widget, equality means the widget's path matches this pattern. Against
			// another hook, it means the Path strings are identical.
			return other is Widget ? Equals(other as Widget) : Equals(other as GuestLoginUIHook);
		}

		public bool Equals(GuestLoginUIHook other)
		{
			return other != null && other.Path == Path;
		}

		public bool Equals(Widget other)
		{
			return other != null && IsMatch(other.Path);
		}

		public override int GetHashCode()
		{
			// Built from Path, which keeps it consistent with hook-to-hook Equals.
			return Path.GetHashCode();
		}
	}

	public class GuestLoginSettingsAsset:ServerSettingsPackageAsset<GuestLoginSettingsAsset, GuestLoginSettings>
	{
	}
}
