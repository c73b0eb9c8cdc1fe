/*
 * Wraps a server object for a campaign decision point and exposes its numeric id and its decision
 * point enum.
 */
using UnityEngine.Scripting;

namespace TaldaRio
{
	[Preserve]
	public class CampaignDecisionPointModel : SFSObjectWrapper<CampaignDecisionPointModel>
	{
		public CampaignManager.DecisionPoint DecisionPoint;

		public short Id => GetShort("id", -1);

		public CampaignDecisionPointModel(object obj)
			: base(obj)
		{
		}

		public override void UpdateObject()
		{
			base.UpdateObject();
			// Re-read from the "value" string on each update, with NONE as the fallback.
			DecisionPoint = GetEnumFromStr("value", CampaignManager.DecisionPoint.NONE);
		}
	}
}
