/*
 * Lets a tester trigger any campaign decision point by hand. Opening the tab fills a dropdown with
 * the decision point names and wires a button that triggers the chosen one and then closes the
 * whole admin menu.
 */
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine.UI;

namespace TaldaRio {

	public class AdminCampaignMenu : AdminMenuCategory<AdminCampaignMenu>
	{
		public const string MENU_TITLE = "Campaign Tester";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminCampaignMenu";

		public Dropdown decisionPointDropdown;
		public UnityEngine.UI.Button decisionPointButton;

		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}

		public override void OnOpen()
		{
			base.OnOpen();

			decisionPointDropdown.AddOptions(typeof(CampaignManager.DecisionPoint).EnumNames().ToList());
			decisionPointButton.onClick.AddListener(KnockDecisionPoint);
		}

		private void KnockDecisionPoint()
		{
			// The dropdown index is cast straight to the enum, so the options must stay in the
			// same order as the enum's numeric values.
			CampaignManager.KnockDecisionPoint((CampaignManager.DecisionPoint)decisionPointDropdown.value);
			AdminMenu.Close();
		}
	}
}
