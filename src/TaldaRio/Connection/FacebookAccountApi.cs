/*
 * Calls two Facebook-related account endpoints and reports the results through listener objects.
 * CheckUserExists uses RESTClient with a relative path, parses the result field into a merge
 * status, and turns HTTP or parse failures into OnError. UpdateFacebookToken sends the token and
 * its expiration to the game host. Each call starts a profiler stat before sending and stops it
 * first thing in the response callback, so the measurement covers the full round trip.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Connection;
using TaldaRio.Connection.Account;
using TaldaRio.Extensions;
using TaldaRio.Profiling;
using TaldaRio.REST;
using UnityEngine;

namespace TaldaRio.Connection
{
	public class FacebookAccountApi : IAccountApi, IServerApi
	{
		/// <summary>
		/// Gets the merge result from a string.
		/// </summary>
		/// <returns>The merge result.</returns>
		/// <param name="result">Result.</param>
		public static UserExistsResponse GetMergeResult( string result )
		{
			// Matching is exact and case-sensitive. Null or any other string, such as new_user,
			// throws ResponseParseError with the raw value in its message.
			if ( result != null ) {
				switch (result) {
					
				case "NOTHING_TO_MERGE":		return UserExistsResponse.NOTHING_TO_MERGE;
				case "NEW_USER":				return UserExistsResponse.NEW_USER;				
				case "EXIST_USER":				return UserExistsResponse.EXIST_USER;				
				case "EXIST_USER_MERGED":		return UserExistsResponse.EXIST_USER_MERGED;				
				case "EXIST_USER_VIDEOGAME":	return UserExistsResponse.EXIST_USER_VIDEOGAME;
				}
			}
			throw new ResponseParseError( "UserExists", result );
		}

		public void CheckUserExists( string facebookToken, IUserExistsListener listener )
		{
			var urlSttring = $"/platform/check/installed/{ProjectSettings.GetGameName()}/facebook";
			var paramsHash = new Dictionary<string, object> {
		        { "token", facebookToken }
		    };

			urlSttring = urlSttring.BuildURL( paramsHash, false );

			ScriptProfiler.Start<CheckUserExistsStat>();

			RESTClient.Get( urlSttring, null, null, 
				(RESTClientResponse response) => 
					{						
						ScriptProfiler.Stop<CheckUserExistsStat>();

						if (response.GetError().IsValid()) 
						{
                            listener.OnError(new HttpError(response.GetError()));
                            return;
						}

						// ResponseParseError derives from ApiError, so an unrecognised result is
						// reported through OnError instead of escaping the callback.
						try {
							listener.OnSuccess(ParseUserExistsReponse(response.GetResultHash()));
						} catch (ApiError error) {
							listener.OnError(error);
						}
                        return;
					} );
		}

		private static UserExistsResponse ParseUserExistsReponse( Hashtable data )
		{
			return FacebookAccountApi.GetMergeResult( data.GetString("result") );
		}

		public void UpdateFacebookToken( string facebookToken, long expiration, IBasicServerApiListener listener )
		{
			// Unlike CheckUserExists, this URL is absolute, built from the game host, game name
			// and platform label, and the expiration is sent as its decimal string.
			var urlSttring = $"{ProjectSettings.GetGameHost()}/facebook/game/token/refresh/{ProjectSettings.GetGameName()}/{ProjectSettings.GetPlatformLabel()}";
			var paramsHash = new Dictionary<string, object> {
		        { "token", facebookToken },
		        { "expiredDate", expiration.ToString() }
		    };

			urlSttring = urlSttring.BuildURL( paramsHash, false );

			ScriptProfiler.Start<UpdateFacebookTokenStat>();


			HTTPClient.GetStatic( urlSttring, (HTTPClient.ResponseData response) => 
				{						
						ScriptProfiler.Stop<UpdateFacebookTokenStat>();

						if (response.HasError) 
						{
							listener.OnError(new HttpError(response.Error));
							return;
						}
						else
						{
							listener.OnSuccess();
						}
					}, 30f );
		}
	}
}
