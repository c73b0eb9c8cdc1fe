/*
 * Adapts a single ErrorHandler delegate to IServerApiListener; a null handler is replaced by a
 * no-op, so OnError can always invoke it.
 */
namespace TaldaRio.REST
{
	public class ServerApiAdapter :IServerApiListener
	{
		private	ErrorHandler	onError;

		public	ServerApiAdapter(ErrorHandler onError)
		{
			this.onError = onError ?? (_=>{});
		}

		public	void	OnError(ApiError error)
		{
			onError(error);
		}

		public	delegate 	void ErrorHandler(ApiError error);
	}
}
