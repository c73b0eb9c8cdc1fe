using System;
using System.Collections;
using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Coroutine building blocks and delayed calls run on a MonoBehaviour.
    /// </summary>
    public static class CoroutineExt
    {
        /// <summary>
        /// A coroutine that just calls the action (null: does nothing).
        /// </summary>
        public static IEnumerator Do(this Action action)
        {
            if (action != null)
                action();
            yield break;
        }

        public static IEnumerator WaitForSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Runs the coroutines one after the other.
        /// </summary>
        public static IEnumerator Chain(this MonoBehaviour mb, params IEnumerator[] coroutines)
        {
            foreach (var coroutine in coroutines)
                yield return mb.StartCoroutine(coroutine);
        }

        public static Coroutine WaitForSecondsAndExec(this MonoBehaviour mb, float seconds, Action action)
        {
            return mb.StartCoroutine(Chain(mb, WaitForSeconds(seconds), action.Do()));
        }

        public static Coroutine WaitForSecondAndExec(this MonoBehaviour mb, float seconds, Action<object> action, object args = null)
        {
            return mb.WaitForSecondsAndExec(seconds, () => action(args));
        }

        public static Coroutine WaitForFramesAndExec(this MonoBehaviour mb, int frames, Action action)
        {
            return mb.StartCoroutine(WaitFrames(frames, action));
        }

        public static Coroutine WaitForFramesAndExec(this MonoBehaviour mb, int frames, Action<object> action, object args = null)
        {
            return mb.WaitForFramesAndExec(frames, () => action(args));
        }

        /// <summary>
        /// Calls the action once the clip has had time to play through, or timeBeforeEnd seconds
        /// before that.
        /// </summary>
        public static Coroutine WaitForAudioAndExec(this MonoBehaviour mb, AudioClip clip, Action action, float timeBeforeEnd = 0f)
        {
            return mb.WaitForSecondsAndExec(Math.Max(0f, (clip != null ? clip.length : 0f) - timeBeforeEnd), action);
        }

        private static IEnumerator WaitFrames(int frames, Action action)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
            action();
        }
    }
}
