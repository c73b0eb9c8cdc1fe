/*
 * Declares the audio shouter. Banks of shouts are registered and unregistered singly or in lists,
 * and most calls come in both a string-key form and an Enum-key form. A shout can play once,
 * returning an AudioSource and optionally calling back when it finishes. It can also play as a
 * loop that is later looked up, stopped or cleared by key, or wait in a queue with played and
 * finished callbacks. Music has its own calls for playing, muting, enabling and reading the
 * current source.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TaldaRio {
	
	public interface IShouter {
		bool RegisterBank(ShouterBank bank);
		bool RegisterBanks(List<ShouterBank> banks);
		bool UnregisterBank(ShouterBank bank);
		bool UnregisterBanks(List<ShouterBank> bank);
		ShouterBank GetShouterBank(string shout);
		List<string> GetKeys();

		void DumpBanks();		

		bool HasShout(string shout);
		AudioSource Shout(string shout, Action onFinished = null, float timeOut = -1, bool fadeInOut = false);
		AudioSource Shout(string shout, int index, Action onFinished = null, float timeOut = -1, bool fadeInOut = false);
		LoopSource GetActiveShoutLoop(string shout);
		LoopSource GetActiveShoutLoop(Enum shout);
		AudioSource ShoutLoop(string shout);
        void StopLoopsFrom(ShouterBank bank);
		/// <summary>
		/// By default, stopping a loop fades it using a fateTime of 0.25; ClearShoutLoop is a
		/// separate call with no fade option.
		/// </summary>
		void StopShoutLoop(string shout, bool fade = true, float fateTime = 0.25f);
		void StopShoutLoop(Enum shout, bool fade = true, float fateTime = 0.25f);
		void ClearShoutLoop(string shout);
		void ClearShoutLoop(Enum shout);
		
		AudioSource Shout(Enum shout, Action onFinished = null, float timeOut = -1, bool fadeInOut = false);
		AudioSource Shout(Enum shout, int index, Action onFinished = null, float timeOut = -1, bool fadeInOut = false);
		AudioSource ShoutLoop(Enum shout);

		AudioSource LoadShout(string shout, bool loop);
		AudioSource LoadShout(Enum shout, bool loop);

		bool IsLoopPlaying(string shout);
		bool IsLoopPlaying(Enum shout);

		void QueueShout(QueuedShout shout);
		void QueueShout(string shout, int index = -1, float timeout = -1f, bool autoFadeOut = false, Action<QueuedShout, AudioSource> onPlayed = null,
			Action<QueuedShout> onFinished = null);
		void QueueShout(Enum shout, int index = -1, float timeout = -1f, bool autoFadeOut = false, Action<QueuedShout, AudioSource> onPlayed = null,
			Action<QueuedShout> onFinished = null);

		bool IsMusicPlaying();
		void MuteMusic(bool mute);
		void EnableMusic(bool enable = true);
		bool ShoutMusic(string shout, float volume = -1);
		bool ShoutMusic(Enum shout, float volume = -1);
		AudioSource GetCurrentMusic();
	}	
}
