/*
 * Maps a numeric voice code to the name of the bundle that holds that voice, and wraps the game
 * client's shouter so that bingo events play voice lines by key. Every play method reaches the
 * shouter through GameClient.Instance, so a client must exist before any of them is called.
 */
using Bingo.Settings;
using TaldaRio;
using UnityEngine;

namespace Bingo.SFX
{
	public static class BingoVoices
	{
		public const string FALLBACK_VOICE = "Chica";

		/// <summary>
		/// If the code has no definition, the settings' default voice is used; if that is also
		/// missing, the constant name is returned.
		/// </summary>
		public static string GetMasterBundleForVoiceCode(int genderVoice)
		{
			VoiceDefinition voice = VoicesSettings.Instance.GetVoiceDefinitionWithCode(genderVoice);
			if (voice == null)
			{
				voice = VoicesSettings.Instance.GetDefaultVoice();
			}

			return voice == null ? FALLBACK_VOICE : voice.VoiceName;
		}

		public static void PlayBallNumber(int ballNumber)
		{
			// Subtracts one, so ball 1 plays entry 0 under the Balls key.
			GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.Balls, ballNumber - 1);
		}

		public static void PlayBuyCards()
		{
			GameClient.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.BuyCards, -1, -1f, false);
		}

		public static void PlayBingo()
		{
			GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.Bingo);
		}

		public static void PlayBingoOther()
		{
			GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.BingoOther);
		}

		public static void PlayStart()
		{
			GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.Start);
		}

		public static void PlayStartSoon()
		{
			GameClient.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.StartSoon, -1, -1f, false);
		}

		public static void PlayStartSoon(int sound)
		{
			// Uses the same shift as PlayBallNumber, so sound 1 plays entry 0.
			GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.StartSoon, sound - 1);
		}
	}
}
