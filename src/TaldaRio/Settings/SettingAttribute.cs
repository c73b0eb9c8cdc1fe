/*
 * Class attribute that marks a settings type as remote or not and names its bucket.
 */
#region namespaces

using System;
using TaldaRio.Extensions;

#endregion

namespace TaldaRio.Settings
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class SettingAttribute : Attribute
    {
        public SettingAttribute(bool isRemote)
        {
            IsRemote = isRemote;
            Bucket = "prefs";
        }

        /// <summary>
        /// Setting(false) binds to the one-argument constructor above and gets "prefs"; this
        /// constructor runs only when a bucket is passed, which may be null.
        /// </summary>
        public SettingAttribute(bool isRemote, string bucket = null)
        {
            IsRemote = isRemote;
            Bucket = bucket;
        }

        public bool IsRemote { get; private set; }

        public string Bucket { get; private set; }
    }
}
