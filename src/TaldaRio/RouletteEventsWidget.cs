using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// The prize description of the bonus roulette; collecting the prize hides it and closes the
	/// roulette popup.
	/// </summary>
	public class RouletteEventsWidget : Node
	{
		public void OnPrizeCollected()
		{
			gameObject.SetActive(false);
			GetComponentInParent<Popup>().Map(popup => popup.Close());
		}
	}
}
