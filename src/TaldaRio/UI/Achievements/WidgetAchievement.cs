/*
 * Shows one achievement icon whose image is fetched on demand. OnAwake caches the spinner, sprite
 * holder and lock, and hides the spinner and the lock. DownloadSprite needs Achievement set first;
 * it shows the spinner and starts loading the image URL. On success the icon and the lock become
 * buttons that share one touch handler, the spinner is hidden, and unachieved entries show the
 * lock over a dimmed icon.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Achievements
{
    public class WidgetAchievement : UIWidget
    {
        private Spinner spinner;
        private GameObject spriteHolder;
        private RemoteSprite remoteSprite;

        private GameObject spriteLock;


        public delegate void WidgetAchievementHandler( Button button, AchievedAchievementWrapper achievement, bool last );

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event WidgetAchievementHandler OnWidgetTouched = ( button, achievement, last ) => { };

        public AchievedAchievementWrapper Achievement { get; set; }

        public bool Last { get; set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            spinner = GetChildGameObject( "SpriteSpinner" ).GetComponent<Spinner>();
            spinner.gameObject.SetActive( false );
            spinner.Stop();

            spriteHolder = GetChildGameObject( "SpriteHolder" );
            remoteSprite = spriteHolder.GetOrAddComponent<RemoteSprite>();

            spriteLock = GetChildGameObject( "SpriteLock" );
            spriteLock.SetActive( false );
        }

        public void DownloadSprite()
        {
            spinner.gameObject.SetActive( true );
            spinner.Play();

            remoteSprite.SetSprite( Achievement.ImageUrl, success =>
            {
                // Errors while wiring up the buttons are logged instead of escaping the callback;
                // when success is false the callback does nothing.
                try
                {
                    if ( success )
                    {
                        Button achievementButton = spriteHolder.GetOrAddComponent<Button>();
                        Button lockButton = spriteLock.GetOrAddComponent<Button>();

                        var lockAnimation = lockButton.GetComponent<Animation>();

                        // The icon and the lock react to a touch in the same way: they raise
                        // OnWidgetTouched with this widget's achievement and row-end flag, and
                        // then play the lock's Animation.
                        lockButton.OnTouched = achievementButton.OnTouched = delegate
                        {
                            OnWidgetTouched( achievementButton, Achievement, Last );
                            lockAnimation.Play();
                        };

                        achievementButton.ContainsEvenIfNotVisible = true;

                        spinner.Stop();
                        spinner.SetActive( false );

                        spriteLock.SetActive( !Achievement.Achieved );
                        // Unachieved icons are drawn at alpha 0.33 with white tint, so only their
                        // opacity drops.
                        if ( !Achievement.Achieved )
                        {
                            (remoteSprite.RemoteRenderer as SpriteRenderer).color = new Color( 1, 1, 1, 0.33f );
                        }
                    }
                }
                catch ( Exception e )
                {
                    Debug.LogError( "Failed to download achievemnt image." );
                    Debug.LogException( e );
                }
            } );
        }
    }
}
