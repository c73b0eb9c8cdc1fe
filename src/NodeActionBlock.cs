/*
 * A pooled node action with no effect of its own. It holds until Unblock is called, then runs a
 * fixed 0.1-second linear duration and finishes like any other action.
 */
using TaldaRio;

public class NodeActionBlock : NodeAction
{
    public bool Block = true;

    public NodeActionBlock()
    {
    }


    public override void Init(object[] args)
    {
        base.Init(0.1f, Interpolator.LinearInst);
    }

    public override void Cleanup()
    {
        Block = true;

        base.Cleanup();
    }

    protected override void PerformActionLogic()
    {
    }

    public override void Update(float dt)
    {
        // While blocked, base.Update is skipped, so AccTime does not advance and the 0.1 seconds
        // count only from Unblock.
        if (!Block)
        {
        base.Update(dt);
        }
    }

    public void Unblock()
    {
        Block = false;
    }


    public static NodeActionBlock Create()
    {
        return NodeActionFactory.BuildNodeAction<NodeActionBlock>();
    }
}
