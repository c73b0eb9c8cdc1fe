/*
 * Wraps one entry of the minigame list. UpdateObject reads the id, uid and active flag, and maps
 * the "type" string onto MinigameType, giving UNSUPPORTED for any string it does not recognise.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
	public class MinigameWrapper : SFSObjectWrapper<MinigameWrapper>
	{
		/// <summary>
		/// Same members as MinigameModel uses, including BINGO and CHEST, with UNSUPPORTED at -1.
		/// </summary>
		public enum MinigameType
		{
			UNSUPPORTED = -1,
			CUBE,
			SHOOT,
			SLOTS,
			BINGO,
			EXTRA_BONUS,
			CHEST,
			WHEEL
		}

		public MinigameWrapper (object obj) : base (obj) {}

		// Attributes
		public int Id { get; private set; }
		public string Uid { get; private set; }
		public bool Active { get; private set; }
		public MinigameType Type { get; private set; }

		// Methods

		override public void UpdateObject ()
		{
			base.UpdateObject ();
			Id = GetInt ("id", -1);
			Uid = GetString ("uid", string.Empty);
			Active = GetBool ("active", false);
			Type = GetMinigameType ();
		}


		MinigameType GetMinigameType()
		{
			string uid = GetString ("type", string.Empty);

			// Only five strings are matched here. "BINGO" and "CHEST" return UNSUPPORTED, while
			// MinigameModel maps them to their own values.
			switch (uid) {
				case "CUBE":
					return MinigameType.CUBE;
				case "SHOOT":
					return MinigameType.SHOOT;
				case "SLOTS":
					return MinigameType.SLOTS;
				case "EXTRA_BONUS":
					return MinigameType.EXTRA_BONUS;
				case "WHEEL":
					return MinigameType.WHEEL;
				default:
					return MinigameType.UNSUPPORTED;
			}
		}
	}
}
