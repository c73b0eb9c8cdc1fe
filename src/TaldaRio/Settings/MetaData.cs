/*
 * Abstract base for settings metadata groups, registered under the name metadata. It records a
 * bucket and requires subclasses to handle change and save notices, age comparison and copying.
 */
#region namespaces


#endregion

namespace TaldaRio.Settings
{
    [Name("metadata")]
    public abstract class MetaData<TMetaData> : SettingsGroup<TMetaData, NoopChangedEvent<TMetaData>>
        where TMetaData : MetaData<TMetaData>
    {
        public string Bucket { get; private set; }

        public void SetBucket(string bucket)
        {
            Bucket = bucket;
        }

        public abstract void NotifySettingsChanged(ISettingsGroup settings);

        public abstract void NotifySettingsSaved();

        public abstract bool IsOlderThen(TMetaData other);

        public abstract void CopyFrom(TMetaData other);

        /// <summary>
        /// Returns false, so every metadata group answers no to the base class's
        /// change-notification check.
        /// </summary>
        protected override bool ShouldNotifyChange()
        {
            return false;
        }
    }
}
