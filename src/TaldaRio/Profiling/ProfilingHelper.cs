namespace TaldaRio.Profiling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TaldaRio.Helpers.CrossPlatform;

    /// <summary>
    /// Utility Methods to make it easier to access and manage data between Profiler Stats and Groups.
    /// </summary>
    public static class ProfilingHelper
    {
        /// <summary>
        /// Get Stat Group From Stat
        /// </summary>
        /// <param name="statType"> </param>
        /// <returns> </returns>
        public static Type GetGroupFromStat(Type statType)
        {
            // The last type in the stat's hierarchy is taken to be the generic definition, whose
            // first type argument is the group; e.g. StartupStat yields CoreStatGroup.
            var hierarchy = statType.GenerateTypeList<IStat>();

            return hierarchy.Last().GetGenericArguments().First();
        }

        /// <summary>
        /// Get Stat Group From Stat
        /// </summary>
        /// <typeparam name="TStat"> </typeparam>
        /// <returns> </returns>
        public static Type GetGroupFromStat<TStat>() where TStat : IStat { return GetGroupFromStat(typeof(TStat)); }

        /// <summary>
        /// Is Stat In Group. Used to check if the stat definition actually belongs to the group. For example, CoreStatDefinition<CoreStatGroup> belongs to the IStatGroup type and the CoreStatGroup type, since we are checking assignable from, not absolute equality.
        /// </summary>
        /// <param name="statType"> </param>
        /// <param name="groupType"> </param>
        /// <returns> </returns>
        public static bool IsStatInGroup(Type statType, Type groupType) {
            // Assignability rather than equality, so a stat also belongs to every base of its
            // group.
            return groupType.IsAssignableFromX(GetGroupFromStat(statType));
        }

        /// <summary>
        /// Is Stat In Group. Used to check if the stat definition actually belongs to the group. For example, CoreStatDefinition<CoreStatGroup> belongs to the IStatGroup type and the CoreStatGroup type, since we are checking assignable from, not absolute equality.
        /// </summary>
        /// <param name="groupType"> </param>
        /// <typeparam name="TStat"> </typeparam>
        /// <returns> </returns>
        public static bool IsStatInGroup<TStat>(Type groupType) where TStat : IStat { return IsStatInGroup(typeof(TStat), groupType); }

        /// <summary>
        /// Is Stat In Group. Used to check if the stat definition actually belongs to the group. For example, CoreStatDefinition<CoreStatGroup> belongs to the IStatGroup type and the CoreStatGroup type, since we are checking assignable from, not absolute equality.
        /// </summary>
        /// <typeparam name="TStat"> </typeparam>
        /// <typeparam name="TStateGroup"> </typeparam>
        /// <returns> </returns>
        public static bool IsStatInGroup<TStat, TStateGroup>() where TStat : IStat where TStateGroup : IStatGroup { return IsStatInGroup(typeof(TStat), typeof(TStateGroup)); }

        /// <summary>
        /// Load Group from string. Returns null if failure at any point. Can use to check for validity to prevent runtime exceptions.
        /// </summary>
        /// <param name="className"> </param>
        /// <returns> </returns>
        public static Type LoadGroup(string className)
        {
            // Guards against runtime 'type not found' errors, e.g. after a group was renamed.
            try
            {
                // Needs a name Type.GetType can resolve; a short name that cannot be resolved
                // gives null, which fails the check below.
                Type type = Type.GetType(className);

                if (typeof(IStatGroup).IsAssignableFromX(type))
                {
                    return type;
                }

            }
            catch
            {
            }

            return null;
        }


        /// <summary>
        /// Load any enabled groups
        /// </summary>
        /// <returns> </returns>
        public static List<Type> LoadEnabledGroups()
        {
            List<string> searches = AdminScriptProfilerMenu.LoadEnabledGroups();
            List<Type> types = new List<Type>();

            foreach (var s in searches)
            {
                // Names that cannot be resolved are skipped silently, so a stale saved entry does
                // not stop the others from loading.
                Type t = LoadGroup(s);

                if (t != null)
                {
                    types.Add(t);
                }
            }

            return types;
        }
    }
}
