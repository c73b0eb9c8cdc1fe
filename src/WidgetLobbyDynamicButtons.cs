/*
 * Parses lobby button data from JSON into a model that always holds exactly two buttons, a left
 * one and a right one. Any button missing from the data is replaced by a default built from a JSON
 * string. Each button's RunButtonLogic acts on its name: "coins" requests coin packs, "news"
 * triggers the lobby offers decision point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.REST.Minigames;
using UnityEngine;

public class WidgetLobbyDynamicButtons : Node
{
	internal class LobbyButtonsModel : SFSObjectWrapper<LobbyButtonsModel>
	{
		internal class ButtonModel : SFSObjectWrapper<ButtonModel>
		{
			internal class GraphicResourceModel : SFSObjectWrapper<GraphicResourceModel>
			{
				public string Path
				{
					get
					{
						return GetString("path", string.Empty);
					}
				}

				public GraphicResourceModel(object obj)
					: base(obj)
				{
				}

				public override string ToString()
				{
					return string.Format("[Path: {0}]", Path);
				}
			}

			public GraphicResourceModel GraphicResources;

			public string Name
			{
				get
				{
					return GetString("name", string.Empty);
				}
			}

			public ButtonModel(object obj)
				: base(obj)
			{
				// A missing "graphicResources" key yields an empty Hashtable, so CreateOrNull
				// always receives a table rather than null.
				GraphicResources = SFSObjectWrapper<GraphicResourceModel>.CreateOrNull(GetObject("graphicResources", new Hashtable()));
			}

			public void RunButtonLogic()
			{
				string name = Name;
				// Name defaults to an empty string, so any name other than "coins" or "news"
				// simply does nothing.
				if (name != null)
				{
					if (!(name == "coins"))
					{
						if (name == "news")
						{
							CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_OFFERS_LOBBY, null, null);
						}
					}
					else
					{
						GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins, null);
					}
				}
			}
		}

		private const string DEFAULT_LEFT_NAME = "news";

		private const string DEFAULT_RIGHT_NAME = "coins";

		private const string DEFAULT_ASSETS_PATH = "graphicResources/mobile/common/lobbyButtons";

		public Pair<ButtonModel, ButtonModel> Buttons;

		public LobbyButtonsModel(object obj)
			: base(obj)
		{
			List<ButtonModel> list = SFSObjectWrapper<ButtonModel>.CreateFromArray(GetCollection("buttons", new ArrayList()));
			// With 0 entries both buttons are defaults. With 1, the right one is the default
			// "coins". Entries beyond the second are ignored.
			ButtonModel first = (list.Count >= 1) ? list[0] : BuildDefaultButton(true);
			ButtonModel second = (list.Count > 1) ? list[1] : BuildDefaultButton(false);
			Buttons = new Pair<ButtonModel, ButtonModel>(first, second);
		}

		public override string ToString()
		{
			return string.Format("[Left: {0}, Right: {1}]", Buttons.First, Buttons.Second);
		}

		private ButtonModel BuildDefaultButton(bool left)
		{
			// The doubled braces escape string.Format. The left default becomes {"name": "news",
			// "graphicResources": {"path": "graphicResources/mobile/common/lobbyButtons/news"}},
			// and the right one uses "coins" in both places.
			return new ButtonModel(string.Format("{{ \"name\": \"{0}\", \"graphicResources\": {{ \"path\": \"{1}/{0}\" }} }}", (!left) ? "coins" : "news", "graphicResources/mobile/common/lobbyButtons"));
		}
	}

	private static readonly Enum LOG_CATEGORY = CommonLogCategories.HTTP;

	protected override void OnAwake()
	{
		base.OnAwake();
	}

	public void ParseButtonData(string text)
	{
		PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, "Received minigames data: {0}", text));
		// Only the exact text "{}" counts as empty. Any other text, including "{ }", is parsed as
		// JSON.
		if (text == "{}")
		{
			PSLog.W(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, "Minigames came empty"));
		}
		else
		{
			Hashtable hashtable = text.FromJSONString();
			SFSObjectWrapper<LobbyButtonsModel>.CreateOrNull(hashtable);
		}
	}
}
