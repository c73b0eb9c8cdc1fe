/*
 * Turns the string success and error callbacks into one typed callback. On success, a new T is
 * created, refreshed from the parsed JSON and passed with true. On error, the message is logged
 * and the callback gets false and null.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class ResponseHandler<T> : IResponseHandler where T : SFSObjectWrapper<T>,new()
	{
		protected RestAPiCallback<T> Callback;

		public ResponseHandler (RestAPiCallback<T> Callback)
		{
			// A null callback is replaced with a no-op, so the handlers can call it without a
			// check.
			this.Callback = Callback ?? ((success, response) => {});
		}

		public virtual Action<string> GetSuccessHandler()
		{
			return (responseString) =>
			{
				T response = new T();
				// A parse failure is only logged. The callback below still reports success, with
				// an instance that may be empty or only partly filled.
				try
				{
					Hashtable responseHashTable = responseString.FromJSONString();
					response.Refresh(responseHashTable);
				}
				catch (Exception e)
				{
					PSLog.F(CommonLogCategories.Minigames,true,null).Invoke(PSLog.Format("Error parsing HTTP response:\n{0}",e.StackTrace));
				}
				Callback(true,response);
			};
		}

		public virtual Action<string> GetErrorHandler()
		{
			return (error) =>
			{
				PSLog.E(CommonLogCategories.Minigames,true).Invoke(PSLog.Format(error));
				Callback(false, null);
			};
		}
	}
}
