/*
 * Parses an extra bonus status into the last and next collect values, the gap between collects and
 * a can-collect flag, all refreshed in UpdateObject.
 */
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class ExtrabonusResponseWrapper : SFSObjectWrapper<ExtrabonusResponseWrapper>
	{
		public ExtrabonusResponseWrapper() : base(null) { }

		public ExtrabonusResponseWrapper(object obj) : base(obj) { }

		// Attributes
		public long LastCollect { get; private set; }
		public long NextCollect { get; private set; }
		public bool CanCollect { get; private set; }
		public long TimeBetweenCollect { get; private set; }

		// Methods
		
		override public void UpdateObject()
		{
			base.UpdateObject();
			// A missing key gives -1 for each long and false for canCollect.
			LastCollect = GetLong("lastCollect", -1);
			NextCollect = GetLong("nextCollect", -1);
			CanCollect = GetBool ("canCollect", false);
			TimeBetweenCollect = GetLong("timeBetweenCollect", -1);
		}
	}
}
