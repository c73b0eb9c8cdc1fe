/*
 * Implements ISettingsGroup with no behaviour: getters return fixed empty values, mutators do
 * nothing, and Serialize and LoadPackage hand back a new empty Hashtable on each call.
 */
using System.Collections;

namespace TaldaRio.Settings
{
	public abstract class NullSettingsGroup : ISettingsGroup
	{
		protected NullSettingsGroup(){}
		public string Name
		{
			get { return "NULL"; }
		}
		public bool IsDirty
		{
			get
			{
				return false;
			}

			// Assignments are discarded, so IsDirty still reads false right after being set to
			// true.
			set
			{
			}
		}

		public SettingAttribute Info
		{
			get
			{
				return null;
			}
		}

		public ISettingsDefinition Definition
		{
			get
			{
				return null;
			}
		}

		public void Deserailize(Hashtable hash)
		{
		}

		public string GetPackagePath()
		{
			return string.Empty;
		}

		public ISettingsGroup Initialize(ISettingsDefinition definition)
		{
			return this;
		}

		public void LoadFromPrefs()
		{
		}

		public Hashtable LoadPackage()
		{
			return new Hashtable();
		}

		public void SaveToPrefs()
		{
		}
		
		public Hashtable Serialize(bool withDefaults = true)
		{
			return new Hashtable();
		}

		public void SetToDefault()
		{
		}
	}
}
