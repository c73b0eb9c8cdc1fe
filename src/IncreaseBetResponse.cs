/*
 * Wraps one player's answer to a bet increase. Player and nickname are read on each access, while
 * Accepted is derived from an optional flag only during UpdateObject.
 */
using Sfs2X.Entities.Data;

public class IncreaseBetResponse : SFSObjectWrapper<IncreaseBetResponse>
{
	public enum State 
	{
		Waiting,
		Accepted,
		Rejected,
	}
	
    public IncreaseBetResponse(object obj) : base(obj) { }

    public long Player
    {
        get { return GetLong("player", -1L); }
    }
    public string Nickname
    {
        get { return GetString("nickname", string.Empty); }
    }
    public State Accepted;

    public override void UpdateObject()
    {        
        base.UpdateObject();

		// An absent "accepted" key means Waiting, true means Accepted and false means Rejected, so
		// checking presence first keeps "no answer yet" separate from a refusal.
		var present = ContainsKey("accepted");
		if (present) {
			bool accepted = GetBool("accepted", false);
			if (accepted) {
				Accepted = State.Accepted;
			} else {
				Accepted = State.Rejected;
			}
		} else {
			Accepted = State.Waiting;
		}
    }
}
