/*
 * Raises an AudioNode's AudioSource volume from 0 to a target volume as the action runs. Duration,
 * volume and interpolator arrive at positions 0, 1 and 2, and duration and interpolator are passed
 * to the base.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class NodeActionAudioFadeIn : NodeAction
    {
        private AudioNode audioNode;
        private float finalVolume;

        public NodeActionAudioFadeIn()
        {
        }


        public override void Init(object[] args)
        {
            base.Init(args.GetOrDefault(ARGS_INDEX_DURATION, 0f), args.GetOrDefault<Interpolator>(2));
            finalVolume = args.GetOrDefault(1, 0f);
        }

        public override void Cleanup()
        {
            finalVolume = 0;

            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            audioNode = GameObject.GetComponent<AudioNode>();
        }

        protected override void PerformActionLogic()
        {
            if (audioNode == null)
            {
                PSLog.W(CommonLogCategories.NodeActions, true)(PSLog.Format("NodeActionAudioFadeIn action can only be applied to AudioNodes!"));
            }
            else
            {

                // Starts from 0 rather than the current volume: finalVolume 0.8 at Percent 0.25
                // with Linear gives 0.2. The AudioSource is looked up again on every update.
                audioNode.GetComponent<AudioSource>().volume = Interpolator.Eval(0, finalVolume, Percent);
            }
        }


        public static NodeActionAudioFadeIn Create(float duration, float volume, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionAudioFadeIn>(duration, volume, interpolator);
        }
    }
}
