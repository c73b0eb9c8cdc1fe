/*
 * Shows up to four achievement icons, each with a loading spinner and a lock overlay. OnAwake
 * finds the holder, spinner and lock of each slot under "VirtualPosition{i}", puts the icons one
 * sorting order above the bar, and hides the spinners, locks and category label. The icons are
 * loaded once, as soon as the bar is visible and achievements have been given, in either order.
 * After an icon downloads, touching it or its lock calls ButtonListener and plays the lock
 * animation. Achievements not yet earned are shown locked and faded.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Assertions;

internal class WidgetAchievementsBar : Node
{
    public Action<Button, AchievementExt, bool> ButtonListener;

    private AchievementExt[] achievements;
    private bool isVisible;
    /// <summary>
    /// One-shot flag: once set, later SetAchievements or visibility changes do not reload the
    /// icons.
    /// </summary>
    private bool spritesDownloaded;
    
    /// <summary>
    /// Four fixed slots; the loops in OnAwake and ShowAchievements depend on this size.
    /// </summary>
    private readonly AchievementElements[] achievementElements = new AchievementElements[4];
    public Label LabelCategory { get; private set; }

    private struct AchievementElements
    {
        public readonly GameObject SpriteHolder;
        public readonly Spinner Spinner;
        public readonly GameObject SpriteLock;

        public AchievementElements(GameObject spriteHolder, Spinner spinner, GameObject spriteLock)
        {
            SpriteHolder = spriteHolder;
            Spinner = spinner;
            SpriteLock = spriteLock;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        // One above the bar's own order, so the icons draw on top of it.
        int sortingOrder = this.GetSortingOrder() + 1;
        string sortingLayer = this.GetSortingLayer();
        for (int i = 0; i < 4; ++i)
        {
            GameObject spriteHolder =
                transform.Find("VirtualPosition" + i + "/SpriteHolder" + i)
                    .gameObject;
            
            spriteHolder.SetSortingOrder(sortingOrder);
            spriteHolder.SetSortingLayer(sortingLayer);
            
            Spinner spinner = transform.Find("VirtualPosition" + i + "/SpriteSpinner" + i).GetComponent<Spinner>();
            spinner.Stop();
            spinner.SetActive(false);
            
            GameObject spriteLock = transform.Find("VirtualPosition" + i + "/SpriteLock" + i).gameObject;
            spriteLock.SetActive(false);

            achievementElements[i] = new AchievementElements(spriteHolder, spinner, spriteLock);
        }

        LabelCategory = GetChildPsLabel("LabelCategoryName");
        LabelCategory.SetActive(false);
    }

    public void SetLabelCategoryText(string text)
    {
        LabelCategory.SetActive(true);
        LabelCategory.text = text;
    }

    protected override void OnVisibilityChanged(bool visible)
    {
        base.OnVisibilityChanged(visible);

        isVisible = visible;
        ShowAchievements();
    }

    public void SetAchievements(AchievementExt[] achievs)
    {
        achievements = achievs;
        
        // Also called from OnVisibilityChanged, so loading starts on whichever of the two
        // conditions is met last.
        ShowAchievements(); 
    }

    protected void ShowAchievements()
    {
        if (isVisible && achievements != null && !spritesDownloaded)
        {
            spritesDownloaded = true;
            
            for (int i = 0; i < achievementElements.Length; ++i)
            {
                // This is the same as i < Length. Slots without an achievement are hidden, and
                // achievements after the fourth are never shown.
                if (i <= achievements.Length - 1)
                {
                    // The last flag is true only for slot index 3, not for the final achievement
                    // when fewer than four are given.
                    InitAchievement(achievements[i], achievementElements[i], (i == 3));
                }
                else
                {
                    achievementElements[i].SpriteHolder.SetActive(false);
                }
            }
        }
    }

    private void InitAchievement(AchievementExt achievement, AchievementElements elements, bool last)
    {
        elements.Spinner.SetActive(true);
        elements.Spinner.Play();

        RemoteSprite remoteSprite = elements.SpriteHolder.GetOrAddComponent<RemoteSprite>();
        // The callback does nothing when success is false, so in that case the spinner keeps
        // running and no button is added.
        remoteSprite.SetSprite(achievement.ImageUrl, success =>
        {
            try
            {
                if (success)
                {
                    var achievementButton = elements.SpriteHolder.GetOrAddComponent<Button>();
                    var buttonLock = elements.SpriteLock.GetOrAddComponent<Button>();
                    var lockAnimation = buttonLock.GetComponent<Animation>();

                    // One delegate serves both the icon and the lock, so touching either reports
                    // the icon button, the achievement and the last flag.
                    Button.OnTouchedDelegate onButtonTouched = b =>
                    {
                        ButtonListener.SafeInvoke(achievementButton, achievement, last);
                        lockAnimation.Play();
                    };
                    buttonLock.OnTouched = onButtonTouched;
                    achievementButton.OnTouched = onButtonTouched;
                    achievementButton.ContainsEvenIfNotVisible = true;

                    elements.Spinner.Stop();
                    elements.Spinner.SetActive(false);

                    elements.SpriteLock.SetActive(!achievement.Achieved);
                    if (!achievement.Achieved)
                    {
                        var spriteRenderer = remoteSprite.RemoteRenderer as SpriteRenderer;
                        // An unearned achievement is drawn at 33% alpha behind its lock.
                        spriteRenderer.color = new Color(1f, 1f, 1f, 0.33f);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while wiring the loaded icon is logged here and not passed
                // on.
                Debug.LogError("Failed to download achievemnt image.");
                Debug.LogException(e);
            }
        });
    }
}
