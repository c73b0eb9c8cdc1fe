/*
 * Cycles a list of bingo patterns on a 5x5 grid of sprite boxes, one pattern per
 * TIME_BETWEEN_PATTERNS seconds. OnAwake gathers boxes SpriteBox1 to SpriteBox25 and hides them,
 * and OnStart runs ShowNextPattern on a repeating timer. UpdatePatterns swaps the list that the
 * timer reads. Box colours come from the enabled and special flags.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TaldaRio.Bingo {
    class Bingo75GamePatternsWidget : Node
    {
        /// <summary>
        /// Fade fits a 0.2 s fade-in, a hold and a 0.2 s fade-out into this interval.
        /// </summary>
        static readonly float TIME_BETWEEN_PATTERNS = 1.0f;

        public Color BoxColorNormal = Color.yellow;
        public Color BoxColorSpecial = Color.cyan;
        public Color BoxColorDisabled = Color.gray;

        private List<Node> boxList;
        private List<Bingo75Pattern> patternsList;
        /// <summary>
        /// Incremented before use, so with three patterns the order shown is 1, 2, 0. It is not
        /// reset when the list changes; the wrap check brings it back into range.
        /// </summary>
        private int patternsPos;

        private Animator animator;

        private bool roundSpecial;
        /// <summary>
        /// Box colours are rewritten only when this flag or roundSpecial changes.
        /// </summary>
        private bool patternEnabled = true;

        protected override void OnAwake()
        {
            base.OnAwake();

            boxList = new List<Node>();
            patternsList = new List<Bingo75Pattern>();
            animator = GetComponent<Animator>();

            patternsPos = 0;

            InitBoxes();
        }

        protected override void OnStart()
        {
            base.OnStart();

            InvokeRepeating("ShowNextPattern", 0f, TIME_BETWEEN_PATTERNS);
        }

        /**
         * Init pattern boxes (25).
         */
        private void InitBoxes()
        {
            for (int i = 0; i < 25; ++i)
            {
                // Box i is SpriteBox(i+1), so pattern Positions index boxList from 0 to 24.
                Node spriteBox = GetChildSprite("SpriteBox" + (i + 1).ToSafeString()).GetComponent<Node>();
                boxList.Add(spriteBox);
            }

            HideAllBoxes();
        }

        /**
         * Show following pattern. a pattern is showed for {@link #TIME_BETWEEN_PATTERNS} seconds.
         */
        private void ShowNextPattern()
        {
            HideAllBoxes();
            if (patternsList.Count > 0)
            {
                patternsPos++;
                if (patternsPos >= patternsList.Count)
                {
                    patternsPos = 0;
                }

                int[] positions = patternsList[patternsPos].Positions;
                for (int i = 0; i < positions.Length; ++i)
                {
                    // With more than one pattern the boxes fade in and out. A single pattern stays
                    // fully opaque until the next tick rebuilds it.
                    if (patternsList.Count > 1)
                    {
                        Fade(boxList[positions[i]]);
                    }
                    else
                    {
                        boxList[positions[i]].SetOpacity(1f);
                    }
                }
            }
        }

        private void Fade(Node box)
        {
            NodeActionFadeIn actionShow = NodeActionFadeIn.Create(0.2f);
            // 1.0 - 0.4 leaves a 0.6 s hold.
            NodeActionDelay actionDelay = NodeActionDelay.Create(TIME_BETWEEN_PATTERNS - 0.4f);
            NodeActionFadeOut actionHide = NodeActionFadeOut.Create(0.2f);
            // Stops any running fade so that two sequences never overlap on one box.
            box.StopAllActions();
            box.RunAction(NodeActionSequence.Create(actionShow, actionDelay, actionHide));
        }

        /**
         * Hide all pattern boxes.
         */
        private void HideAllBoxes()
        {
            for (int i = 0; i < boxList.Count; ++i)
            {
                boxList[i].StopAllActions();
                boxList[i].SetOpacity(0);
            }
        }

        /**
         * Update pattern list of this widget.
         *
         * @param patterns  list of patterns
         * @param enabled   true if patterns are enabled
         */
        public void UpdatePatterns(List<Bingo75Pattern> patterns, bool enabled)
        {
            // The list is stored by reference and patternsPos is kept, so the next tick continues
            // from the old position.
            this.patternsList = patterns;

            if (this.patternEnabled != enabled)
            {
                this.patternEnabled = enabled;
                UpdateBoxColors();
            }
        }

        public void LaunchAnimation()
        {
            if (animator != null)
            {
                animator.enabled = true;
            }
        }
        public void StopAnimation()
        {
            if (animator != null)
            {
                animator.enabled = false;
            }
        }

        public void UpdateSpecial(bool special)
		{
			if (roundSpecial != special)
			{
				roundSpecial = special;
				UpdateBoxColors();
			}
		}

        public void UpdateBoxColors()
        {
            for (int i = 0; i < boxList.Count; ++i)
            {
#pragma warning disable CS0618 // El tipo o el miembro están obsoletos
                // Disabled wins over special, and special wins over normal.
                boxList[i].GetComponent<tk2dSprite>().color = patternEnabled ? (!roundSpecial ? BoxColorNormal : BoxColorSpecial) : BoxColorDisabled;
#pragma warning restore CS0618 // El tipo o el miembro están obsoletos
            }
        }
    }
}
