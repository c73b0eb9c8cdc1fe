/*
 * A corner-menu checkbox that stores its checked state in PlayerPrefs as 1 or 0, loads it on
 * start, and saves it after each touch.
 */
using UnityEngine;

namespace TaldaRio
{
    public class SettingsCornerMenuButton : CornerMenuCheckbox
    {

        public const string SETTINGS_PROP = "game.conf.settings.{0}";

        public string SettingsKey;

        public delegate void OnValueChangedDelegate(SettingsCornerMenuButton button, bool value);
        public OnValueChangedDelegate OnValueChanged;

        private string GetSettingsKey()
        {
            // SettingsKey is appended directly after the constant text to form the PlayerPrefs
            // key.
            return string.Format("{0}{1}", SETTINGS_PROP, SettingsKey);
        }

        public bool SettingsValue
        {
            get
            {
                // A key that was never saved reads as 1, so settings default to on.
                return PlayerPrefs.GetInt(GetSettingsKey(), 1) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(GetSettingsKey(), value ? 1 : 0);
                if(OnValueChanged!=null)
                {
                    OnValueChanged(this,value);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetChecked(SettingsValue, true);
        }

        protected override void NotifyTouched()
        {
            base.NotifyTouched();
            // Saved after the base handler runs, so the value stored is whatever IsChecked reports
            // at that point; the setter then raises OnValueChanged.
            SettingsValue = IsChecked();
        }
    }
}
