/*
 * Wraps a payment library as one persistent Unity object that starts purchases and, every frame,
 * polls for their results, reporting "billed" or "failed" through the callback set by InitFortumo.
 * GetInstance finds or creates the object, MakePurchase builds a request from the Fortumo provider
 * settings and the player's id, and PollBroadcastMessages turns each response into a callback
 * call.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Settings;
using TaldaRio.Extensions;

namespace Fortumo
{
	public class FortumoPlugin : MonoBehaviour 
	{
		private static FortumoPlugin _instance = null;

		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Integrations;

		public static bool Initialized = false;

		public delegate void FortumoCallback(string result);
		private FortumoCallback OperationCallback;

		//We cannot make the constructor private here because monoBehavior cannot be constructed manually
		public FortumoPlugin(){}

		/// <summary>
		/// Returns the cached instance, else one already in the scene, else a new one kept across
		/// scene loads; only the new-object path calls InitFortumo, so a found object keeps its
		/// callback and leaves Initialized unchanged.
		/// </summary>
		public static FortumoPlugin GetInstance() {
			if (_instance != null)
				return _instance;

			_instance = FindObjectOfType(typeof(FortumoPlugin)) as FortumoPlugin;

			if (_instance)
			{
				return _instance;
			}

			GameObject obj = new GameObject ("FortumoPlugin");
			_instance = obj.AddComponent<FortumoPlugin>();

			DontDestroyOnLoad (_instance);

			InitFortumo ();

			return _instance;
		}

		/// <summary>
		/// Goes through GetInstance first so _instance exists; when that call creates the object it
		/// runs InitFortumo with no callback, and this outer call then overwrites it with
		/// _callback.
		/// </summary>
		public static void InitFortumo(FortumoCallback _callback=null) {
			GetInstance ();

			_instance.OperationCallback = _callback;
			Initialized = true;
		}

		public static void MakePurchase(string product_id) {
			// Does nothing unless a GameController and its Client exist, because the player id
			// from that client becomes productName.
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance () && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance ().Client != null) {

				FortumoProviderHash fortumoHash = PaymentsServerSettings.Providers.Fortumo;
				FortumoProductHash productHash = fortumoHash.GetProductWithId(product_id);
				mp.PaymentRequest request = new mp.PaymentRequest {
					displayString = productHash.DisplayName,
					serviceId = productHash.ServiceId,
					appSecret = productHash.AppSecret,
					productName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetPlayerTalsavikId().ToString(),
					consumable = true
				};

				PSLog.L(LOG_CATEGORY).Invoke(":FORTUMO: make purchase . {0}:{1} => {2}".Format(product_id, request.displayString, request.serviceId));
				// A request lacking a service id or app secret is logged but never sent.
				if(!string.IsNullOrEmpty(request.serviceId) && !string.IsNullOrEmpty(request.appSecret))
				{
					mp.MpUtils.MakePayment(request);
				}
			}
		}

		void Update() {
			this.PollBroadcastMessages ();
		}

		private void PollBroadcastMessages()
		{
			long broadcast_message_id = mp.MpUtils.PullBroadcastMessageId();
			// Only positive ids are queried; any other value means no result is waiting this
			// frame, and a Pending response produces no callback.
			if(broadcast_message_id > 0)
			{
				mp.MpUtils.QueryPaymentResponse(broadcast_message_id, delegate(mp.PaymentResponse response) {
					if (response == null) {
						return;
					}

					switch (response.billingStatus) {
					case mp.MessageStatus.Billed:
						if (OperationCallback != null) {
							OperationCallback ("billed");
						}
						Debug.Log (":FORTUMO: payment OK!");
						break;
					case mp.MessageStatus.Failed:
						if (OperationCallback != null) {
							OperationCallback ("failed");
						}
						Debug.Log (":FORTUMO: payment failed :(");
						break;
					case mp.MessageStatus.Pending:
						break;
					}

				});
			}
		}
	}

}
