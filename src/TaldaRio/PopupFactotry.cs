/*
 * Gives each popup subclass a static Show that opens one instance in the current scene.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
	public class PopupFactotry<T> : Popup where T : PopupFactotry<T>
	{
		public static void Show()
		{
			Scene scene = GameController.GetCurrentScene();
			if( scene )
			{
				scene.OpenPopupUnique<T>();
			}
		}
	}
}
