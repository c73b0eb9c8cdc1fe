/*
 * Corner button that opens and initialises the configuration popup when touched.
 */
namespace TaldaRio
{
	public class SettingsCornerButton : CornerMenuButton
	{
		protected override void NotifyTouched ()
		{
			base.NotifyTouched ();

			OpenPopup<PopupConfiguration>((popup)=>{
                popup.Init();
			});
		}
	}
}
