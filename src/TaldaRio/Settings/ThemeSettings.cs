/*
 * Holds the theme group's preload configuration and runs the startup preload. The static accessors
 * read fields through Instance. StartupPreload looks up the set named by StartupPreloadSetName and
 * asks each of its asset definitions to preload. Each asset definition hands itself to
 * ThemeManager.PreloadAsset, and its completion is reported to a MultiGate sized to the set's
 * asset count.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Jobs;

namespace TaldaRio.Settings
{
	/// <summary>
	/// SettingsGroup.NotifyPropertyChanged builds this event with
	/// Activator.CreateInstance(typeof(TEvent), Name, this), so this (string, ThemeSettings)
	/// constructor signature must stay.
	/// </summary>
	public class ThemeSettingsChangedEvent : BaseSettingsChangedEvent<ThemeSettings>
	{
		public ThemeSettingsChangedEvent(string name, ThemeSettings value) : base(name, value)
		{
			
		}
	}

	[Name("theme")]
	[Setting(false)]
	[Serializable]
	public class ThemeSettings : SettingsGroup<ThemeSettings, ThemeSettingsChangedEvent>
	{
		[Header("Startup Preload")]
		[SerializeField]
		[HashableField("startup_set_name", null, "StartupPreloadSetName")]
		private string startupPreloadSetName;
		/// <summary>
		/// The serialized key is the plain name, so stored data must use that exact key to
		/// match this field.
		/// </summary>
		[HashableField("startup_blocking_preload", false, "BlockingStartupPreload")]
		[SerializeField]
		private bool blockingStartupPreload;
		
		[Header("Preload Definitions")]
		[SerializeField]
		[HashableField("startup_preload", null, "PreloadSets")]
		private PreloadSet[] preloadSets;

		[Header("Default Scenes")]
		[SerializeField]
		[HashableField("preload_login", true, "PreloadLogin")]
		private bool preloadLogin = true;
		[SerializeField]
		[HashableField("preload_lobby", true, "PreloadLobby")]
		private bool preloadLobby = true;
		[SerializeField]
		[HashableField("preload_game", true, "PreloadGame")]
		private bool preloadGame = true;
		
		/// <summary>
		/// These accessors read Instance without a null check, so a ThemeSettings group must
		/// already have been initialized, since Initialize is what sets the static instance.
		/// </summary>
		public static bool PreloadLogin { get { return Instance.preloadLogin; } }
		public static bool PreloadLobby { get { return Instance.preloadLobby; } }
		public static bool PreloadGame { get { return Instance.preloadGame; } }

		public static string StartupPreloadSetName { get { return Instance.startupPreloadSetName; } }
		public static bool BlockingStartupPreload { get { return Instance.blockingStartupPreload; } }

		/// <summary>
		/// Skips null sets and sets whose name fails StringUtils.IsValid, then compares names
		/// ignoring case and returns the first match, so "Intro" finds a set named "intro"; it
		/// returns null when the array is null, empty or has no match.
		/// </summary>
		public static PreloadSet FindPreloadSet(string setName)
		{
			if(Instance.preloadSets != null && Instance.preloadSets.Length > 0)
			{
				foreach(var preloadSet in Instance.preloadSets)
				{
					if(preloadSet != null && StringUtils.IsValid(preloadSet.SetName) && preloadSet.SetName.EqualsIgnoreCase(setName))
					{
						return preloadSet;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The caller's onFinished runs in both branches: after the matched set's preloads report
		/// back, or at once when no set matches.
		/// </summary>
		public static void StartupPreload(Action onFinished = null)
		{
			var startupSet = FindPreloadSet(StartupPreloadSetName);
			if(startupSet != null)
			{
				startupSet.Preload(onFinished);
			}
			else
			{
				onFinished.SafeInvoke();
			}
		}

	}


	[Serializable]
	public class PreloadSet : Hashable
	{
		[HashableField("name", null, "Name")]
		[SerializeField]
		private string setName;
		[HashableField("preloads", null, "Preloads")]
		[SerializeField]
		private PreloadAssetDefinition[] preloads;

		public string SetName { get { return setName; } }

		public PreloadAssetDefinition[] Preloads { get { return preloads; } }

		public void Preload(Action onFinished = null)
		{
			if(Preloads != null && Preloads.Length > 0)
			{
				// With three assets the gate is created with a count of 3 and gets one Knock from
				// each asset's callback.
				var gate = new MultiGate(Preloads.Length, onFinished);
				foreach(var preload in Preloads)
				{
					preload.Preload(() => {
						gate.Knock();
					});	
				}
			}
			else
			{
				onFinished.SafeInvoke();
			}
		}
	}

	[Serializable]
	public class PreloadAssetDefinition : Hashable
	{
		public enum AssetType { RawPath, Background, Logo, Resources }
		[HashableField("path", null, "Path")]
		[SerializeField]
		private string path;
		[HashableField("is_localized", false, "IsLocalized")]
		[SerializeField]
		private bool isLocalized;
		[HashableField("type", AssetType.Resources, "Type")]
		[SerializeField]
		private AssetType type = AssetType.Resources;
		
		public string Path { get { return path; } }
		public bool IsLocalized { get { return isLocalized; } }
		public AssetType Type { get { return type; } }
		
		/// <summary>
		/// The success flag from ThemeManager.PreloadAsset is ignored, so a failed asset still runs
		/// onFinished and still knocks its set's gate.
		/// </summary>
		public void Preload(Action onFinished = null)
		{
			ThemeManager.PreloadAsset(this, success => {
				onFinished.SafeInvoke();
			});
		}
	}
}
