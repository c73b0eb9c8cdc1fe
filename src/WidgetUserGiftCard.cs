/*
 * One selectable friend entry in the bingo gift-card popup, showing an avatar and a name. It
 * locates the popup by its instance name on wake, so the popup must already exist in the scene.
 * Selecting or deselecting keeps the popup's selectedPlayers list in step with the check box and
 * refreshes the popup's price label and slider.
 */
using UnityEngine;
using TaldaRio;
using System.Collections.Generic;

public class WidgetUserGiftCard : Node
{

    CheckBox 				checkBoxSelect = null;
    AvatarRemoteSprite	avatar;
    
    PopupBingoGiftCards		giftCardsScript = null;
    public Shader 			StencilContentShader;
    public long 			userId;

	protected override void OnAwake ()
    {
        base.OnAwake();

        // Looks the popup up by its instantiated object name. If no object with that name exists,
        // this call fails.
        giftCardsScript = GameObject.Find("PopupBingoGiftCards(Clone)").GetComponent<PopupBingoGiftCards>();

        checkBoxSelect 	= GetComponent<CheckBox>();
        avatar			= GetChildSprite("Avatar").GetComponent<AvatarRemoteSprite>();

        // After each touch the entry's selection is re-applied and the popup slider is refreshed.
        checkBoxSelect.OnTouched += delegate (Button CheckBox)
        {
            ToggleSelected();
            giftCardsScript.RefreshSlider();
        };
    }

    /// <summary>
    /// The avatar is optional. The entry always starts deselected, which also removes it from the
    /// popup's list.
    /// </summary>
    public void Init(long id, string name)
    {
        userId = id;
        if (avatar != null)
        {
            avatar.SetAvatarSprite(userId, AvatarRemoteSprite.AvatarType.MediumAvatar);
        }
        GetChildLabel("LabelName").text = name;
        Select(false);
    }

    public bool IsSelected()
    {
        return checkBoxSelect.IsChecked();
    }

    /// <summary>
    /// Adding checks for duplicates first, so the same entry is never listed twice. Either way, the
    /// price label and slider are updated afterwards.
    /// </summary>
    public void Select(bool select)
    {
        if (select)
        {
            checkBoxSelect.Check(true);
            if (!giftCardsScript.selectedPlayers.Contains(this))
                giftCardsScript.selectedPlayers.Add(this);
        } else
        {
            checkBoxSelect.Uncheck(true);
            
            giftCardsScript.selectedPlayers.Remove(this);

            
        }
        giftCardsScript.UpdatePriceLabel();
        
        giftCardsScript.slider.Resfresh();
    }

    /// <summary>
    /// Reads the check box's current state and passes it to Select, so the shared list and labels
    /// follow the box.
    /// </summary>
    void ToggleSelected()
    {
        bool select = IsSelected();
        Select(select);
    }
}
