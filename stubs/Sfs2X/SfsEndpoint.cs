// Stand-in for the network under the SmartFoxServer 2X client: the in-process link from the client to a server stand-in
// listening on a loopback port (stubs/Server registers itself here).
using System.Collections.Concurrent;
using System.Net;
using Sfs2X.Requests;

namespace Sfs2X
{
	internal interface ISfsEndpoint
	{
		void Connected(SmartFox client);
		void Handle(SmartFox client, IRequest request);
		void Ping(SmartFox client);
		void Disconnected(SmartFox client);
	}

	internal static class SfsEndpoints
	{
		static readonly ConcurrentDictionary<int, ISfsEndpoint> listening = new ConcurrentDictionary<int, ISfsEndpoint>();

		public static void Listen(int port, ISfsEndpoint endpoint) => listening[port] = endpoint;
		public static void Close(int port) => listening.TryRemove(port, out _);

		// Only this machine is reachable: a loopback address or "localhost" with a listening port.
		public static ISfsEndpoint Find(string host, int port)
		{
			bool local = host == "localhost" || (IPAddress.TryParse(host ?? "", out var ip) && IPAddress.IsLoopback(ip));
			return local && listening.TryGetValue(port, out var e) ? e : null;
		}
	}
}
