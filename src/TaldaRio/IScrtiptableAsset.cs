/*
 * An asset that serializes itself, reports a name and version, and reacts to version changes.
 */
namespace TaldaRio {
	public interface IScrtiptableAsset {
	    void Deserialize();
	    void Serialize();
		string GetName();
        int GetVersion();
        void OnVersionChanged(int newVersion);
	}

}
