/*
 * Holds a named server endpoint and checks whether it is usable or matches the Host and Port of
 * the GameClient singleton. It converts to and from a Hashtable keyed by name, host, port and id.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio
{
	public class HostItem
	{
		public string Name;
		public string Host;
		public int Port;
		public short Id;

		public HostItem(string name, string host, int port, short id = 0)
		{
			this.Name 		= name;
			this.Host 		= host;
			this.Port 		= port;
			this.Id			= id;
		}

		public bool IsValid { get { return StringUtils.IsValid(this.Host) && this.Port > 0; } }

		/// <summary>
		/// The host comparison ignores case, while the port must match exactly.
		/// </summary>
		public bool IsCurrentHost()
		{
			return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Host.Equals(this.Host, StringComparison.InvariantCultureIgnoreCase) && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Port == this.Port;
		}

		public override string ToString()
		{
			return string.Format("{0}: [{1}] ({2}:{3})", Name, Id, Host, Port);
		}

		/// <summary>
		/// As shown, this returns a new HostItem rather than null, reading the same keys that
		/// Serialize writes.
		/// </summary>
		public static HostItem CreateOrNull(Hashtable hash)
		{
			return new HostItem(
				hash.Get("name", string.Empty), 
				hash.Get("host", string.Empty), 
				hash.Get("port", 0), 
				hash.Get("id", default(short))
			);
		}

		public Hashtable Serialize()
		{
			var result = new Hashtable()
			{
				{ "name", this.Name },
				{ "host", this.Host },
				{ "port", this.Port },
				{ "id", this.Id },
			};
			return result;
		}
	}
}
