/*
 * Static registry and switchboard for script timing stats. Init runs once: it discovers every
 * IStat and IStatGroup class, assigns each stat to the first group that claims it, then enables
 * groups according to the saved selection. Start and Stop look up or create a StatData keyed by
 * the stat's full type name and optional category, and do nothing unless that stat is enabled.
 * Enabling or disabling works per group and cascades to each stat in that group; stats that belong
 * to no group can never be enabled. StatContainer keeps its accumulated results until Flush clears
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;

namespace TaldaRio.Profiling
{
    public static class ScriptProfiler
    {
        /// <summary>
        /// Guards Init so that discovery and the lookup tables are built only on the first call.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// Stat types currently switched on; an empty set means profiling as a whole is off.
        /// </summary>
        private static HashSet<Type> enabledStats = new HashSet<Type>();
        private static HashSet<Type> enabledGroups = new HashSet<Type>();
        /// <summary>
        /// Group type to the stat types assigned to it.
        /// </summary>
        private static Dictionary<Type, List<Type>> groupStatsLUT = new Dictionary<Type, List<Type>>();
        /// <summary>
        /// Reverse map from each stat type to its one owning group; a stat missing here counts as
        /// ungrouped.
        /// </summary>
        private static Dictionary<Type, Type> statGroupLUT = new Dictionary<Type, Type>();
        /// <summary>
        /// Filled in Init with the type list generated for each grouped stat.
        /// </summary>
        private static Dictionary<Type, List<Type>> statTypeListLUT = new Dictionary<Type, List<Type>>();

        /// <summary>
        /// Profiling counts as enabled once at least one stat is enabled.
        /// </summary>
        public static bool IsEnabled { get { return enabledStats.Count > 0; } }
        /// <summary>
        /// Keys are the stat type's full name, plus ".category" when a category is given.
        /// </summary>
        public static Dictionary<string, StatData> StatContainer { get; private set; }
        public static Type[] AvailableGroups { get; private set; }

        static ScriptProfiler()
        {
            ScriptProfiler.StatContainer = new Dictionary<string, StatData>();
        }

        public static void Init()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            // Materialised as a list so that matched candidates can be removed from it while
            // looping.
            var groupStatsCandidates = Utils.FindClassesOfType<IStat>().ToList();
            AvailableGroups = Utils.FindClassesOfType<IStatGroup>();
            foreach (var groupType in AvailableGroups)
            {
                groupStatsLUT[groupType] = new List<Type>();
                // Iterates backwards because RemoveAt shifts the later items; going forwards would
                // skip the candidate right after each removal.
                for (int i = groupStatsCandidates.Count - 1; i >= 0; i--)
                {
                    var statCandidate = groupStatsCandidates[i];
                    if (ProfilingHelper.IsStatInGroup(statCandidate, groupType))
                    {
                        groupStatsLUT[groupType].Add(statCandidate);
                        statGroupLUT[statCandidate] = groupType;
                        // Removing a matched candidate means later groups never see it, so each
                        // stat lands in at most one group: the first one in AvailableGroups that
                        // claims it. This also keeps the Add on the next line from meeting a
                        // duplicate key.
                        groupStatsCandidates.RemoveAt(i);
                        statTypeListLUT.Add(statCandidate, Utils.GenerateTypeList<IStat>(statCandidate, false));
                    }
                }
            }

            // Runs only after the lookup tables are complete, since enabling a group reads
            // groupStatsLUT.
            InitializeStats();
        }

        public static void RefreshLogCat()
        {
            // Keeps the profiler's log category in step with the enabled state; call this again
            // after changing groups at runtime.
            if (IsEnabled)
            {
                PSLog.EnableLogCat(CommonLogCategories.ScriptProfiler, false);
            }
            else
            {
                PSLog.SuppressLogCat(CommonLogCategories.ScriptProfiler, false);
            }
        }

        private static void InitializeStats()
        {
            // This local shadows the static enabledGroups field; it holds only the saved
            // selection, while the field is filled through EnableStatGroup.
            var enabledGroups = ProfilingHelper.LoadEnabledGroups();

            foreach (var groupType in AvailableGroups)
            {
                // Each discovered group is set explicitly, so a group missing from the saved
                // selection is switched off, not left in its previous state.
                EnableStatGroup(groupType, enabledGroups.Contains(groupType));
            }

            RefreshLogCat();
        }

        private static void EnableStat(Type type, bool enable)
        {
            // Types that belong to no group are ignored, so they cannot be enabled.
            if (statGroupLUT.ContainsKey(type))
            {
                if (enable)
                {
                    enabledStats.Set(type);
                }
                else
                {
                    enabledStats.Remove(type);
                }
            }
        }

        private static void EnableStat<TStat>(bool enable) where TStat : IStat
        {
            EnableStat(typeof(TStat), enable);
        }

        public static void EnableStatGroup(Type type, bool enable)
        {
            // Unknown group types are ignored entirely, including their stats.
            if (groupStatsLUT.ContainsKey(type))
            {
                if (enable)
                {
                    enabledGroups.Set(type);
                }
                else
                {
                    enabledGroups.Remove(type);
                }

                foreach (var statType in groupStatsLUT[type])
                {
                    EnableStat(statType, enable);
                }
            }
        }

        public static bool IsStatEnabled<TStat>() where TStat : IStat
        {
            return enabledStats.Contains(typeof(TStat));
        }

        public static bool IsGroupEnabled(Type type)
        {
            return enabledGroups.Contains(type);
        }

        public static List<Type> GetStatsInGroup(Type type)
        {
            // Uses the dictionary indexer, so a type that is not a known group throws
            // KeyNotFoundException instead of returning null.
            return groupStatsLUT[type];
        }

        public static StatData GetStat<TStat>(string category = null) where TStat : IStat
        {
            // Returns null whenever the stat is disabled; callers outside Start and Stop must
            // check for this.
            if (IsEnabled && IsStatEnabled<TStat>())
            {
                StatData outStat = null;
                var statKey = typeof(TStat).FullName;

                if (category != null)
                {
                    // For example, a stat named Game.LoadStat with category "Lobby" is stored
                    // under "Game.LoadStat.Lobby".
                    statKey = "{0}.{1}".Fmt(statKey, category);
                }

                // Entries are created lazily on first use and then reused, so repeated calls
                // accumulate into the same StatData.
                if (!StatContainer.TryGetValue(statKey, out outStat))
                {
                    outStat = new StatData(category);
                    StatContainer[statKey] = outStat;
                }

                return outStat;
            }
            return null;
        }

        public static void Start<TStat>(string category = null) where TStat : IStat
        {
            if (IsEnabled && IsStatEnabled<TStat>())
            {
                // The type array is supplied through a lambda so it is built only when the log
                // line is actually formatted.
                PSLog.L(CommonLogCategories.ScriptProfiler, true)(PSLog.Format("Start: {0}", () => new[] { typeof(TStat) }));
                // The same enabled check as in GetStat was just passed, so GetStat does not return
                // null here.
                GetStat<TStat>(category).Start();
            }
        }

        public static void Stop<TStat>(string category = null, string info = null) where TStat : IStat
        {
            if (IsEnabled && IsStatEnabled<TStat>())
            {
                // The stat is stopped before the log call, so the logging cost does not count
                // toward the measured time.
                GetStat<TStat>(category).Stop(info);
                PSLog.L(CommonLogCategories.ScriptProfiler, true)(PSLog.Format("Stop: {0}", () => new[] { typeof(TStat) }));
            }
        }

        public static void Flush()
        {
            // Discards collected timings only; the enabled stats and groups stay as they were.
            StatContainer.Clear();
        }
    }
}
