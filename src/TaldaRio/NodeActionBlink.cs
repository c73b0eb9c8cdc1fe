/*
 * Blinks a Node by chaining two alpha fades, up to maxAlpha and back to 0, each taking half the
 * blink duration, and repeating the pair.
 */
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class NodeActionBlink : NodeActionSequence
    {
        public NodeActionBlink()
        {
        }


        public override void Init(object[] args)
        {
            float blinkDuration = args.GetOrDefault(0, 0.25f);
            float maxAlpha = args.GetOrDefault(1, 0.5f);

            base.Init();
            // With NumRepeats left at -1 this repeats without end. The defaults give two
            // 0.125-second halves.
            RepeatAgain = true;
            Add(NodeActionAlphaTo.Create(blinkDuration * 0.5f, maxAlpha),
                NodeActionAlphaTo.Create(blinkDuration * 0.5f, 0));
        }


        public static NodeActionBlink Create(float duration = 0.25f, float maxAlpha = 0.5f)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionBlink>(duration, maxAlpha);
        }
    }
}
