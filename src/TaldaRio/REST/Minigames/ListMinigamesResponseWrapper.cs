/*
 * Parses the minigame list response into MinigameWrapper entries, one per element of the
 * "minigames" array.
 */
using System.Collections;
using System.Collections.Generic;

using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class ListMinigamesResponseWrapper : SFSObjectWrapper<ListMinigamesResponseWrapper>
	{
		public ListMinigamesResponseWrapper() : base(null) { }

		public ListMinigamesResponseWrapper(object obj) : base(obj) { }

		// Attributes
		List<MinigameWrapper> minigames;
		public MinigameWrapper[] Minigames { get { return minigames.ToArray (); } }

		// Methods
		
		override public void UpdateObject()
		{
			base.UpdateObject ();
			// The list is created before parsing, so a bad "minigames" value still leaves
			// Minigames as an empty array.
			minigames = new List<MinigameWrapper>();
			InitializeMinigames ();
		}

		void InitializeMinigames()
		{
			// A missing key yields the empty default and no log. Only a value that is not an
			// ArrayList is logged as an error.
			ArrayList minigamesArray = GetCollection ("minigames", new ArrayList ()) as ArrayList;
			if (minigamesArray == null)
			{
				PSLog.E(CommonLogCategories.Minigames,true).Invoke(PSLog.Format("Error parsing minigames property"));
				return;
			}

			foreach (object obj in minigamesArray)
			{
				minigames.Add (new MinigameWrapper (obj));
			}
		}
	}
}
