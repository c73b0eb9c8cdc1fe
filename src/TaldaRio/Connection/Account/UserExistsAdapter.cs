/*
 * Adapts a pair of delegates to IUserExistsListener. A null delegate becomes a no-op, so either
 * callback may be omitted.
 */
using System;
using UnityEngine;
using TaldaRio.REST;

namespace TaldaRio.Connection.Account
{
	public class UserExistsAdapter : IUserExistsListener
	{
		private Action<UserExistsResponse> onSuccess;
		private Action<ApiError> onError;

		public UserExistsAdapter(Action<UserExistsResponse> onSuccess, Action<ApiError> onError)
		{
			this.onSuccess = onSuccess ?? (_ => {});
			this.onError = onError ?? (_ => {});
		}

		public void OnError(ApiError error)
		{
			this.onError(error);
		}

		public void OnSuccess(UserExistsResponse response)
		{
			this.onSuccess(response);
		}
	}
}
