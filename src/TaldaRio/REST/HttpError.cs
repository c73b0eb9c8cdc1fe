/*
 * Derives from ApiError, so handlers that catch ApiError also receive it.
 */
namespace TaldaRio.REST
{
	public class HttpError : ApiError
	{
		public HttpError(string message):base(message)
		{
		}
	}
}
