/*
 * Read-only view of a campaign record. Most properties read the wrapped object on each access,
 * while the nested decision point model is rebuilt on each UpdateObject.
 */
using UnityEngine.Scripting;

namespace TaldaRio
{
	[Preserve]
	public class CampaignInfoModel : SFSObjectWrapper<CampaignInfoModel>
	{
		public CampaignDecisionPointModel CampaignDecisionPoint;

		public int ID => GetInt("id", -1);

		public string UId => GetString("uid");

		public string Title => GetString("title");

		public bool Active => GetBool("active");

		public bool Archived => GetBool("archived");

		public bool Editable => GetBool("editable");

		public long DateInit => GetLong("dateInit");

		public long DateFinish => GetLong("dateFinish");

		public int Order => GetInt("order");

		public bool CampaignStarted => GetBool("campaignStarted");

		public bool Valid => GetBool("valid");

		public CampaignInfoModel(object obj)
			: base(obj)
		{
		}

		public override void UpdateObject()
		{
			base.UpdateObject();
			// Built through CreateOrEmpty from the nested "campaignDecisionPoint" object,
			// replacing the previous instance on every update.
			CampaignDecisionPoint = SFSObjectWrapper<CampaignDecisionPointModel>.CreateOrEmpty(GetObject("campaignDecisionPoint"));
		}
	}
}
