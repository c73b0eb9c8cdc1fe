/*
 * Defines a common base for download events and one event that carries a file name.
 */
using TaldaRio.Events;

namespace TaldaRio {
	public abstract class DownloadEvent : IEvent {}

	public class OnDownloadCacheCleared : DownloadEvent {
		public readonly string FileName;

		public OnDownloadCacheCleared(string fileName) {
			FileName = fileName;
		}

	}
}
