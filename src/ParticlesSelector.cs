/*
 * Serializable selector that stores an index into the particle settings entries and resolves it
 * through ParticlesManager.Settings on every read. PrefabName is null when there is no entry.
 */
using UnityEngine;
using TaldaRio;

[System.Serializable]
public class ParticlesSelector
{
	[HideInInspector]
	public int cachedIndex = 0;

	public string PrefabName
	{
		get
		{
			var entry = ParticlesManager.Settings.GetEntry(cachedIndex);

			if (entry != null)
				return entry.Prefab.Path;
			else
				return null;
		}
	}

	public ParticlesSettingsAsset.ParticlesSettingsEntry SettingsEntry { get { return ParticlesManager.Settings.GetEntry(cachedIndex); } }
}
