using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.States.Quests
{
    /// <summary>
    /// Quest definition asset: the state to run, the atoms it watches and whether Inputs is a watch
    /// list or an ignore list.
    /// </summary>
    public class Quest : ScrtiptableAsset<Quest>
    {
        public const string QUEST_FOLDER = nameof(Quests);

        public DataDrivenState              State;
        public List<DataDrivenStateAtomAsset> Inputs;
        /// <summary>
        /// When true, every atom except those in Inputs advances the quest.
        /// </summary>
        public bool                         Blacklist;

        /// <summary>
        /// Returns null outside play mode; otherwise path is taken relative to the Quests folder.
        /// </summary>
        public static Quest LoadQuest(string path)
        {
            // if we've loaded by name, the asset name HAS to be composed of the folder path
            // relative to the resource path
            if (Application.isPlaying)
            {
                return LoadAsset(Utils.CombinePaths(QUEST_FOLDER, path));
            }

            // unable to load assets if the application isnt running
            return null;
        }
    }
}
