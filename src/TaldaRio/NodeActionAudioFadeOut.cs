/*
 * Lowers an AudioNode's AudioSource volume from its level at the first Run down to 0. Duration,
 * volume and interpolator arrive at positions 0, 1 and 2.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class NodeActionAudioFadeOut : NodeAction
    {
        private AudioNode audioNode;
        private float initialVolume;

        public NodeActionAudioFadeOut()
        {
        }


        public override void Init(object[] args)
        {
            base.Init(args.GetOrDefault(ARGS_INDEX_DURATION, 0f), args.GetOrDefault<Interpolator>(2));
            initialVolume = args.GetOrDefault(1, 0f);
        }

        public override void Cleanup()
        {
            initialVolume = 0;

            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            audioNode = GameObject.GetComponent<AudioNode>();
            // Replaces the volume argument with the source's current volume, so the fade starts
            // from what is actually playing.
            initialVolume = audioNode.GetComponent<AudioSource>().volume;
        }

        protected override void PerformActionLogic()
        {
            if (audioNode == null)
            {
                PSLog.W(CommonLogCategories.NodeActions, true)(PSLog.Format("NodeActionFadeOut action can only be applied to AudioNodes!"));
            }
            else
            {
                // Subtracting the eased share from the start reverses the ramp: initial 0.6 at
                // Percent 0.5 with Linear gives 0.6 - 0.3 = 0.3, and Percent 1 gives 0.
                audioNode.GetComponent<AudioSource>().volume = initialVolume - Interpolator.Eval(0, initialVolume, Percent);
            }
        }


        public static NodeActionAudioFadeOut Create(float duration, float volume, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionAudioFadeOut>(duration, volume, interpolator);
        }
    }
}
