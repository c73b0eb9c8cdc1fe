/*
 * Base class for log-category providers. A subclass names an enum type, and each value of that
 * enum becomes a LogCatItem. CreateProfiles builds the list once, keeps it in cachedLogs, and
 * derives three fixed profiles from it: Default with only the enabled items, All with every item,
 * and None with no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using TaldaRio.Settings;

namespace TaldaRio
{
    public abstract class LogCatProvider : IEnumLogCatProvider, ILogCatProvider, ILogProfileProvider
    {
        protected List<LogCatItem> cachedLogs;

        protected LogCatProvider()
        {
        }

        public abstract Type GetEnumCategories();

        public virtual List<LogCatItem> GetCategories()
        {
            var categories = new List<LogCatItem>();
            var enumValues = GetEnumCategories().EnumValues();
            foreach (Enum value in enumValues)
            {
                // The item's Category gets value.Name(true, true) and its FriendlyName gets
                // value.ToString(), following the constructor's parameter order.
                categories.Add(new LogCatItem(IsDefaultEnabled(value), value.Name(true, true), value.ToString()));
            }

            return categories;
        }

        /// <summary>
        /// With this default, no category is enabled, so the Default profile is empty unless a
        /// subclass overrides it.
        /// </summary>
        public virtual bool IsDefaultEnabled(Enum category)
        {
            return false;
        }

        public virtual List<DebugUserSettings.LogProfile> CreateProfiles()
        {
            // Built only on the first call; later calls reuse the same list, so later changes to
            // the enum or to IsDefaultEnabled are not picked up unless a subclass clears the
            // protected field.
            cachedLogs = cachedLogs ?? GetCategories();

            var categories = new List<DebugUserSettings.LogProfile>();

            categories.Add(DebugUserSettings.LogProfile.CreateProfile("Default",
                cachedLogs.Where(x => x.Enabled).ToList(), true));
            categories.Add(DebugUserSettings.LogProfile.CreateProfile("All", cachedLogs, true));
            categories.Add(DebugUserSettings.LogProfile.CreateProfile("None", new List<string>(), true));

            return categories;
        }
    }

    [Serializable]
    public class LogCatItem : ICopyable<LogCatItem>
    {
        public bool Enabled;
        public string Category;
        public string FriendlyName;

        public LogCatItem(bool enabled, string category, string friendlyName)
        {
            Enabled = enabled;
            Category = category;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// Equality compares Category only, so two items for the same category with different
        /// Enabled or FriendlyName values are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as LogCatItem;
            return o != null && Category.Equals(o.Category);
        }

        public override int GetHashCode()
        {
            // Hashes on Category only, so equal items produce the same hash code.
            return Category.GetHashCode();
        }

        public LogCatItem GenerateCopy()
        {
            return new LogCatItem(Enabled, Category.Copy(), FriendlyName.Copy());
        }
    }
}
