/*
 * Fades a Node's opacity toward a target alpha. Duration, alpha and interpolator arrive at
 * argument positions 0, 1 and 2, and duration and interpolator are passed on to the base in its
 * own 0 and 1 layout.
 */
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class NodeActionAlphaTo : NodeAction
    {
        private Node node;
        private float finalAlpha;

        public NodeActionAlphaTo()
        {
        }
        public override void Init(object[] args)
        {
            base.Init(args.GetOrDefault(ARGS_INDEX_DURATION, 0f), args.GetOrDefault<Interpolator>(2));
            finalAlpha = args.GetOrDefault(1, 0f);
        }

        public override void Cleanup()
        {
            finalAlpha = 0;

            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            node = GameObject.GetComponent<Node>();
        }

        protected override void PerformActionLogic()
        {
            if (node == null)
            {
                PSLog.W(CommonLogCategories.NodeActions, true)(PSLog.Format("NodeActionAlphaTo action can only be applied to Nodes!"));
            }
            else
            {
                // The start is the current opacity each frame, so the value closes in step by
                // step. Going from 1 toward 0, Percent 0.5 gives 0.5, then Percent 0.6 gives 0.5 -
                // 0.5 * 0.6 = 0.2.
                node.SetOpacity(Interpolator.Eval(node.GetOpacity(), finalAlpha, Percent));
            }
        }


        public static NodeActionAlphaTo Create(float duration, float alpha, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionAlphaTo>(duration, alpha, interpolator);
        }
    }
}
