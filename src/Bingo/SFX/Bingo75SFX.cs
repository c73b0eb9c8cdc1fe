/*
 * Entry points for the 75-ball bingo sound effects, each passing a shouter key and clip index to
 * the shared GameClient Shouter. Some sounds are guarded. The countdown loop starts once and
 * restarts only after StopCountdown re-arms it. PlayShoutUnique keeps a flag per key and index so
 * the same clip does not overlap itself. Marked-number sounds go to a lazily created
 * Bingo75SFXBehaviour that rotates through the available clips. Power-up sounds are resolved from
 * the power-up uid into a shouter key name.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using System;
using TaldaRio.Bingo;

namespace Bingo.SFX
{
	public static class Bingo75SFX
	{
        #region SFX Behaviour

        /// <summary>
        /// Created on the first PlayMarkedNumber call and recreated if its GameObject is gone; it
        /// holds the clip rotation state between calls.
        /// </summary>
        private static Bingo75SFXBehaviour sfxBehaviour;

        #endregion

        #region Countdown

        /// <summary>
        /// Keeps PlayCountdown from starting a second loop and voice line while one is running;
        /// only StopCountdown sets it back to true.
        /// </summary>
        private static bool canPlayCountdown = true;

		public static void PlayCountdown()
		{
			if( canPlayCountdown )
			{
				canPlayCountdown = false;
				PersistentSingleton<GameClient>.Instance.Shouter.ShoutLoop( BingoShouterKeys.Countdown );
                BingoVoices.PlayStartSoon();
			}
        }

		public static void StopCountdown()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.StopShoutLoop( BingoShouterKeys.Countdown, false, 0.25f );
            canPlayCountdown = true;
        }
		
		#endregion
		#region Mission
		
		public static void PlayStartMission()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.StartMission );
		}
		#endregion
		#region Cards
		
		public static void PlayOpenCard()
		{
			PlayShoutUnique( Bingo75ShouterKeys.OpenCards, 0 );
		}

		public static void PlayCloseCard()
		{
			PlayShoutUnique( Bingo75ShouterKeys.CloseCard, 0 );
		}

		#endregion

		#region Times

		public static void PlayBingo( int index, float timeout, Action<QueuedShout, AudioSource> OnPlayed )
		{
			PersistentSingleton<GameClient>.Instance.Shouter.QueueShout( Bingo75ShouterKeys.BingoSung, index, timeout, true, OnPlayed, null );
		}

		public static void PlayBingoOther()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.Shout( BingoVoiceShouterKeys.BingoOther );
		}

		public static void PlayLastBingo()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.QueueShout( Bingo75ShouterKeys.BingoSung, 1 );
		}

		#endregion
		#region Marked Number
		
		/// <summary>
		/// Members are cast to int and used as the clip index, so Press plays clip 0, Choose 1,
		/// Activate 2 and Update 3; reordering them changes which clip plays.
		/// </summary>
		public enum PowerUpSFX
		{
			Press,
			Choose,
			Activate,
			Update,
		}

		public static void PlayMarkedNumber()
		{
			if( sfxBehaviour.GetGameObjectSafe() == null )
			{
				GameObject go_sfxBehaviour = new GameObject( "Bingo75SFXBehaviour" );
				sfxBehaviour = go_sfxBehaviour.AddComponent<Bingo75SFXBehaviour>();
			}
			sfxBehaviour.PlayMarkedNumber();
		}

		public static void PlaySlotHint()
		{
			PlayShoutUnique( Bingo75ShouterKeys.SlotHint, 0 );
		}

		#endregion
		#region Buy Cards

		public static void PlayBuyCards( int numCards, bool hasPowerUp = false )
		{
			// The index differs by one between the branches: for 3 cards, a purchase with a
			// power-up plays clip 3 and one without plays clip 2.
			if( hasPowerUp )
			{
				PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.BuyCards, numCards );
			}
			else
			{
				PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.BuyCards, numCards - 1 );
			}
		}
		#endregion
		#region PowerUps

		/// <summary>
		/// Plays the given sound of the powerup.
		/// </summary>
		/// <param name="powerUp">The PowerUp sound to be played.</param>
		public static void PlayPowerUp( Bingo75PowerUp powerUp, PowerUpSFX sfx )
		{
			PlayPowerUp( powerUp.Uid, sfx );
		}

		public static void PlayPowerUp( string uid, PowerUpSFX sfx )
		{
			int index = (int) sfx;
			PlayPowerUp( uid, index );
		}

		public static void PlayPowerUp( string uid, int index )
		{
			// The uid is appended to "powerup_" and the result is parsed into Bingo75ShouterKeys,
			// with POWERUP_MIRROR passed as the default for names that do not match.
			string key = "powerup_{0}".Fmt( uid );
			var powerUpType = key.ToEnumDefault<Bingo75ShouterKeys>( Bingo75ShouterKeys.POWERUP_MIRROR, true );
			PlayShoutUnique( powerUpType, index );
		}

		private static void PlayShoutUnique( Enum key, int index )
		{
			PlayShoutUnique( key.Name(), index );
		}

		/// <summary>
		/// Maps key name to clip index to a playing flag; inner entries are created on first query
		/// and never removed.
		/// </summary>
		static Dictionary<string, Dictionary<int, bool>> playingUniqueShouts = new Dictionary<string, Dictionary<int, bool>>();
		private static void PlayShoutUnique( string key, int index )
		{
			if( IsShoutNotPlaying( key, index ) )
			{
				// The flag is raised before Shout and cleared only by the completion callback, so
				// the same key and index stay blocked until the Shouter invokes it.
				SetShoutPlaying( key, index, true );
				PersistentSingleton<GameClient>.Instance.Shouter.Shout( key, index, () =>
				                                                       {
					SetShoutPlaying( key, index, false );
				} );
			}
		}

		static bool IsShoutNotPlaying( string key, int index )
		{
			if( !playingUniqueShouts.ContainsKey( key ) )
			{
				playingUniqueShouts.Add( key, new Dictionary<int, bool>() );
			}

			if( !playingUniqueShouts[key].ContainsKey( index ) )
			{
				playingUniqueShouts[key].Add( index, false );
			}

			return !playingUniqueShouts[key][index];
		}

		static void SetShoutPlaying( string key, int index, bool value )
		{
			playingUniqueShouts[key][index] = value;
		}

        /// <summary>
		/// Plays the SFX of a powerup that can't be used.
		/// </summary>
		public static void PlayPowerUpCantUse()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.POWERUP_CANT_USE );
		}

		public static void PlayPowerUpsEnter()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.POWERUPS_ENTER );
		}

        public static void PlayNewMission()
        {
            PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.NewMission );
        }

		public static void PlayBingoBallHalo()
		{
			PersistentSingleton<GameClient>.Instance.Shouter.Shout( Bingo75ShouterKeys.BINGO_BALL_HALO );
		}
		#endregion
    }

    public class Bingo75SFXBehaviour : Node
    {
        /// <summary>
        /// Five seconds in milliseconds; a longer gap between marked numbers restarts the clip
        /// rotation at index 0.
        /// </summary>
        private const long MAX_TIME_BETWEEN_MARKED_NUMERS = 5 * 1000;

        private int? numMarkedNumberAudios;

        private long lastMarkedNumber;
        private int markedNumberPos;

        public void PlayMarkedNumber()
        {
            // The clip count is read once from the shouter bank. If the bank is missing, the call
            // plays nothing and the lookup is retried on the next call.
            if (!numMarkedNumberAudios.HasValue)
            {
                var bank = PersistentSingleton<GameClient>.Instance.Shouter.GetShouterBank(Bingo75ShouterKeys.MarkedNumber.Name());
                if (bank == null) return;
                numMarkedNumberAudios = bank.GetNumClipsForShout(Bingo75ShouterKeys.MarkedNumber.Name());
            }

            long currentTime = TimeUtils.CurrentTimeMillis();
            // With 3 clips, calls less than five seconds apart play 0, 1, 2, 0, 1; a longer pause
            // resets to 0 before the modulo.
            markedNumberPos++;

            if (currentTime - lastMarkedNumber > MAX_TIME_BETWEEN_MARKED_NUMERS)
            {
                markedNumberPos = 0;
            }

            markedNumberPos %= numMarkedNumberAudios.Value;

            PersistentSingleton<GameClient>.Instance.Shouter.Shout(Bingo75ShouterKeys.MarkedNumber, markedNumberPos);

            lastMarkedNumber = currentTime;
        }
	}
}
