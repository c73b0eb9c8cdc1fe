using System;

namespace TaldaRio {

	/// <summary>
	/// Bit flags in a byte; combine them with OR, for example GoToLogin and ClearToken together
	/// give 3.
	/// </summary>
	[Flags]
	public enum DisconnectionFlag : byte {
		/// <summary>
		/// No special behaviour
		/// </summary>
		None = 0,

		/// <summary>
		/// If set, after disconnect app will go back to login
		/// </summary>
		GoToLogin = 1,

		/// <summary>
		/// If set, after disconnect app will erase PGAConnector auth token
		/// </summary>
		ClearToken = (1 << 1),

		/// <summary>
		/// If set, SmartFox tokens will be removed to avoid reconnection
		/// using them
		/// </summary>
		SfsOnly = (1 << 2),

		/// <summary>
		/// Asked for where the disconnect must go unnoticed by the player
		/// </summary>
		Silent = (1 << 3)
	}

}
