/*
 * An ApiError whose message names the failing method and the unparsed response text.
 */
using UnityEngine;
using TaldaRio.REST;

namespace TaldaRio.Connection
{
	public class ResponseParseError : ApiError
	{
		public ResponseParseError(string method, string response)
        : base(string.Format("Error parsing response of method {0}: {1}", method, response))
		{}
	}
}
