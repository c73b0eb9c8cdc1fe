/*
 * Wraps a server-sent game mode record and turns its keys into typed properties, using a default
 * for each key that is missing. UpdateObject reads Name first and lowercases it, because both the
 * default LocaleKey and ResourceName are built from it. GetGameSceneName chooses a scene by device
 * shape and falls back through the configured names to the project-wide game scene.
 */
using System;
using System.Collections;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class GameMode : SFSObjectWrapper<GameMode>
	{
		public const string DEFAULT_GAME_SCENE_NAME = "GameScene";
		public const string REMOTE_RESOURCE = "gamemodes/{0}/{1}/{2}";

		public int Id { get; private set; }
		public string Name { get; private set; }
		public bool Enabled { get; private set; }
		public Color ModeColor { get; private set; }
		public string LocaleKey { get; private set; }
		public int[] AllowedNumPlayers { get; private set; }
		public bool ThreePlayersOnlyInPrivate { get; private set; }
		public bool ForcePairs { get; private set; }
		public string AspectRatio4x3GameSceneName { get; private set; }
		public string TabletGameSceneName { get; private set; }
		public string DefaultGameSceneName { get; private set; }

		public string[] AvailableLocales { get; private set; }
		public string ResourceName { get; private set; }
		public string RemoteResource { get { return Singleton<ThemeManager, SingletonNoFeatures>.Instance.GetResourcePath(ResourceName);} }
        
		private Hashtable modeScenes;

		public GameMode(object obj) : base(obj)
		{

		}

		public override void UpdateObject()
		{
			base.UpdateObject();
			Id = GetInt("id", 0);
			// Lowercased here, so a record named "Bingo" gives LocaleKey "GameModes.bingo" by
			// default.
			Name = GetString("name", string.Empty).ToLowerInvariant();
			Enabled = GetBool("enabled", true);
			ModeColor = GetColor("color", Color.white);

			AllowedNumPlayers = GetIntArray("allowed_num_players", new int[] { 2, 4 });
			ThreePlayersOnlyInPrivate = GetBool("three_players_only_in_private", true);

			ForcePairs = GetBool("force_pairs", false);
			LocaleKey = GetString("locale_key", $"GameModes.{Name}");

			AvailableLocales = GetStringArray("locales", new string[0]);
			// Example: name "bingo", enabled, locales ["es"] and a current locale of "es" give
			// "gamemodes/bingo/enabled/es". If the current locale is not listed, the fallback
			// locale code fills the last segment.
			ResourceName = string.Format(REMOTE_RESOURCE, Name, Enabled ? "enabled" : "disabled",
				AvailableLocales.Contains(Locales.Instance.LocaleCode)
					? Locales.Instance.LocaleCode
					: LocaleCodes.GetFallbackLocaleCode());

			AspectRatio4x3GameSceneName = GetString("game_scene_name_4x3", null);
			TabletGameSceneName = GetString("game_scene_name_tablet", null);
			DefaultGameSceneName = GetString("game_scene_name", null);
		}

		public void SetEnable(bool enabled)
		{
			// Writes to the wrapped data under the same "enabled" key that UpdateObject reads into
			// Enabled.
			SetBool("enabled", enabled);
		}

		public override string ToString()
		{
			return $"Id: {Id}, Name: {Name}, Enabled: {Enabled}";
		}

		/// <summary>
		/// Each step runs only if the one before left no valid name. Example: a tablet that is also
		/// square, with no 4x3 name set, gets TabletGameSceneName. If every per-mode name is
		/// missing, the project's SceneSettings.GameSceneName is used.
		/// </summary>
		public string GetGameSceneName()
		{
			string gameSceneName = null;

			if (ScreenUtils.IsSquareDevice()) {
				gameSceneName = AspectRatio4x3GameSceneName;
			}

			if (StringUtils.IsNotValid(gameSceneName) && ScreenUtils.IsTabletDevice()) {
				gameSceneName = TabletGameSceneName;
			}

			if (StringUtils.IsNotValid(gameSceneName)) {
				gameSceneName = DefaultGameSceneName;
			}

			return StringUtils.IsValid(gameSceneName) ? gameSceneName : BaseSettings<ProjectSettings>.GetInstance().SceneSettings.GameSceneName;
		}
	}
}
