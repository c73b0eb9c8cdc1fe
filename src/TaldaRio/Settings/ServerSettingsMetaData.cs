/*
 * Metadata for server settings that stores the checksum of the last applied response and the
 * version of the metadata layout; it is marked as not remote.
 */
#region namespaces

using System;
using System.Linq.Expressions;
using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    [Setting(isRemote: false)]
    public class ServerSettingsMetaData : MetaData<ServerSettingsMetaData>
    {
        #region Public Properties
        #region Checksum
        [HashableField("checksum", "", "checksum")]
        private string checksum;

        public string Checksum
        {
            get { return checksum; }
            // Both setters go through SetProperty with the field name, unlike CopyFrom, which
            // writes the field directly.
            set { SetProperty(GetPropertyName(s => s.checksum), ref checksum, value); }
        }
        #endregion
        #region Version
        [HashableField("version", -1, "Version")]
        private int version = -1;

        public int Version
        {
            get { return version; }
            set { SetProperty(GetPropertyName(s => s.version), ref version, value); }
        }
        #endregion
        #endregion

        public override void NotifySettingsChanged(ISettingsGroup settings)
        {
        }

        public override void NotifySettingsSaved()
        {

        }

        /// <summary>
        /// Any difference in checksum counts as older; other.Checksum must be non-null.
        /// </summary>
        public override bool IsOlderThen(ServerSettingsMetaData other)
        {
            return !other.Checksum.Equals(Checksum);
        }

        /// <summary>
        /// Copies only the checksum; version keeps its current value.
        /// </summary>
        public override void CopyFrom(ServerSettingsMetaData other)
        {
            checksum = other.checksum;
        }
    }
}
