/*
 * Corner button that leaves a game by passing its touch to the current scene's back-button
 * handler. It hides itself on rookie tables when the server option asks for that.
 */
using TaldaRio.Extensions;
using TaldaRio.Settings;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Corner menu button for ejecting from a game
	/// </summary>
	public class ExitGameCornerButton : CornerMenuButton 
	{
		protected override void OnStart()
		{
			base.OnStart();

			// Reads the bool "rookie" from room variable "r"; if either is missing, the table
			// counts as non-rookie and the button stays visible.
			if (DefaultGameServerSettings.Options.RookieHideButtons)
			{
				var roomVariables = gameClient.GetRoomVariables("r");
				bool rookieTable = roomVariables != null && roomVariables.GetBool ("rookie", false);
				this.SetActive (!rookieTable);
			}
		}
			

		protected override void NotifyTouched()
		{
			base.NotifyTouched();

			// With no current scene, a touch does nothing beyond the base handling.
			if(Node.CurrentScene != null)
				Node.CurrentScene.OnBackButtonPressed();
		}
	}
}
