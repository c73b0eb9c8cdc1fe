/*
 * Wraps a server data object describing a bet increase. The allowed, waiting and creator values
 * are read on each access, with false, false and -1 as defaults, while Responses is rebuilt only
 * when UpdateObject runs.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

public class IncreaseBetContainer : SFSObjectWrapper<IncreaseBetContainer>
{
    public IncreaseBetContainer(object obj) : base(obj) { }

    public bool Allowed
    {
        get { return GetBool("allowed", false); }
    }
    
    public bool Waiting
    {
        get { return GetBool("waiting", false); }
    }

    public long Creator
    {
        get { return GetLong("creator", -1L); }
    }

    public List<IncreaseBetResponse> Responses { get; private set; }

    public override void UpdateObject()
    {
        base.UpdateObject();

        // A missing "responses" key falls back to an empty SFSArray, so Responses becomes an empty
        // list rather than null after an update.
        Responses = SFSObjectWrapper<IncreaseBetResponse>.CreateFromArray(GetCollection("responses", new SFSArray()));
    }
}
