/*
 * Shows a single admin menu built from a Resources prefab, and blocks input on the current scene
 * while the menu exists. Open instantiates the prefab only when no instance is held. OnAwake wires
 * the close and tutorials buttons and takes the scene's input mutex. OnDie releases the mutex, so
 * each block is paired with one unblock when the menu is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using TaldaRio;

namespace Bingo
{
	public class BingoAdminMenu : Node
	{
		/// <summary>
		/// Set only by Open. After the menu's GameObject is destroyed, Unity's overloaded null
		/// comparison makes this read as null again, so Open and CanOpen allow a new menu.
		/// </summary>
		private static BingoAdminMenu instance;

		public RectTransform ContentPanel;
		public Button CloseButton;
		public Button TutorialsButton;

		protected override void OnAwake ()
		{
			base.OnAwake();
			CloseButton.onClick.AddListener(() => Close());
			TutorialsButton.onClick.AddListener (OpenTutorialsPanel);
		    if (PersistentSingleton<TaldaRio.GameController>.Instance != null &&
		        PersistentSingleton<TaldaRio.GameController>.Instance.CurrentScene != null)
		    {
                PersistentSingleton<TaldaRio.GameController>.Instance.CurrentScene.BlockInputMutex();
            }
		}

		public static void Open()
		{
			if (instance == null) 
			{
				instance = (Instantiate(Redirector.LoadResource ("Bingo/Prefabs/BingoAdminMenu/BingoAdminMenu")) as GameObject).GetComponent<BingoAdminMenu>();
            }
		}

		public static bool CanOpen()
		{
			return instance == null;
		}

		private void Close()
		{
			if (instance != null)
                Utils.Destroy (instance.gameObject);
		}

		public void OpenTutorialsPanel()
		{
			// Checks the panel's static flag so repeated taps do not stack several tutorials
			// panels under ContentPanel.
			if (!BingoTutorialsPanel.IsOpen) 
			{
				var panel = Instantiate (Redirector.LoadResource ("Bingo/Prefabs/BingoAdminMenu/BingoTutorialsPanel")) as GameObject;
				panel.transform.SetParent (ContentPanel, false);
			}
		}

		protected override void OnDie()
		{
		    if (PersistentSingleton<TaldaRio.GameController>.Instance != null &&
		        PersistentSingleton<TaldaRio.GameController>.Instance.CurrentScene != null)
		    {
		        PersistentSingleton<TaldaRio.GameController>.Instance.CurrentScene.UnblockInputMutex();
		    }
            base.OnDie();
		}
	}
}
