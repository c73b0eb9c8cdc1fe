/*
 * Serializable scene entry naming its loading bundle and scene bundles. The name defaults to an
 * empty string in the attribute, while the other fields default to null.
 */
using System;
using UnityEngine;

namespace TaldaRio.Settings
{
	[Serializable]
	public class SceneBundleDefinition : Hashable
	{
		[HashableField("name", "", "Name")]
		[SerializeField]
		private string sceneName;
		[HashableField("loading_bundle_name", null, "LoadingBundleName")]
		[SerializeField]
		private string loadingBundleName;		
		[HashableField("scene_bundle_names", null, "SceneBundleNames")]
		[SerializeField]
		private string[] sceneBundleNames;		

		public string SceneName => this.sceneName;
		public string LoadingBundleName => this.loadingBundleName;
		public string[] SceneBundleNames => this.sceneBundleNames;
	}
}
