/*
 * Base exception for REST API failures, carrying only a message.
 */
using System;
namespace TaldaRio.REST
{
	public class ApiError : Exception
	{
		public ApiError(string message): base(message)
		{
		}
	}
}
