/*
 * Sources a string asset reference can point to: AssetDatabase, Resources, game Resources or
 * bundles.
 */
namespace TaldaRio {
	
	public enum StringAssetRefType {
		AssetDatabase = 0,
		Resources = 1,
		ResourcesGame = 2,
		Bundles = 3
	}
}
