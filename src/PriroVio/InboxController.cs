namespace PriroVio
{
	using UnityEngine;

	/// <summary>
	/// The native plugin's inbox (device notifications) side; PSPluginController attaches it.
	/// </summary>
	public class InboxController : MonoBehaviour
	{
	}
}
