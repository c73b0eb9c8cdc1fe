/*
 * Serializable per-step tutorial configuration covering an optional arrow, a character message
 * box, dynamic arrow placement, and timing and input options. A ScriptableObject asset gathers
 * these steps into a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bingo
{
    [Serializable]
    public class TutorialData
    {
        [Header ("Arrow Config")]
        public bool HasArrow = false;
        public Vector3 ArrowPosition;
        public Vector3 ArrowRotation;
        public bool UseHighlightedObjectPosition = false;
        public Vector3 ArrowOffset;

        [Header ("Character Box Config")]
        public bool HasBoxWidget = false;
        public Vector3 BoxPosition;
        public string CharacterName;
        public string MessageLocale = "";
        public bool HasSkipButton = false;

        [Header ("Arrow dynamic position")]
        public bool DynamicPoint = false;
        public bool ChangedByHeight = false;
        public int ArrowYAxis;
        public int ArrowXAxis;

        [Header ("Other Configs")]
        public FadeIn FadeIn = FadeIn.inactive;
        public FadeOut FadeOut = FadeOut.inactive;
        public bool DisableInputValidate = false;
        public float OpenDelayTime = 0f;
        public bool AutoClose = false;
        public float AutoCloseTime = 0f;
        public bool NoHighlightedObjects = false;
        public bool EatInput = false;
    }

    /// <summary>
    /// Adds a "Tutorial Data Object" entry to the editor's asset creation menu, naming new assets
    /// "TutorialData".
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialData", menuName = "Tutorial Data Object")]
    public class TutorialDataList : ScriptableObject
    {
        /// <summary>
        /// One TutorialData entry per tutorial step, edited in the asset.
        /// </summary>
        public List<TutorialData> TutorialSteps;
    }
}
