using System;
using TaldaRio.Jobs;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Text entry through the device's on-screen keyboard: onChange hears every edit, onReturn
    /// how the keyboard was closed and the final text.
    /// </summary>
    public static class Keyboard
    {
        public enum KeyboardReturnType
        {
            Done,
            Cancel
        }

        public static void Input(string text, Action<KeyboardReturnType, string> onReturn, Action<string> onChange, TouchScreenKeyboardType type,
            bool autocorrection, bool multiline, bool secure, bool alert)
        {
            var keyboard = TouchScreenKeyboard.Open(text, type, autocorrection, multiline, secure, alert);
            Poll(keyboard, text, onReturn, onChange);
        }

        // Checked once a frame until the keyboard closes.
        private static void Poll(TouchScreenKeyboard keyboard, string last, Action<KeyboardReturnType, string> onReturn, Action<string> onChange)
        {
            if (keyboard.text != last && onChange != null)
                onChange(keyboard.text);
            if (keyboard.status == TouchScreenKeyboard.Status.Visible)
            {
                string current = keyboard.text;
                TaskRunner.QueueOnMainThread(() => Poll(keyboard, current, onReturn, onChange));
            }
            else if (onReturn != null)
            {
                onReturn(keyboard.status == TouchScreenKeyboard.Status.Done ? KeyboardReturnType.Done : KeyboardReturnType.Cancel, keyboard.text);
            }
        }
    }
}
