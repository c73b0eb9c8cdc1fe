/*
 * Admin-only menu page with four buttons that reset player state. Two of them reset local user
 * settings, either the tutorial progress or all settings, and then push them with
 * GameClient.SaveUserSettings. Each of those two greys out or disables its button until the save
 * callback reports success or failure. The other two send a named admin action to the server and
 * leave both server-side reset buttons disabled. Button listeners are attached in OnOpen, after
 * the base OnOpen has run.
 */
using TaldaRio;
using TaldaRio.Settings;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class PrefsAdminMenu : TaldaRio.AdminMenuCategory<AdminGameMenu>
{
    public const string MENU_TITLE = "Remote Prefs";
    public const string MENU_PREFAB = "AdminMenu/Menus/PrefsAdminMenu";

    public Button lobbyResetButton;
    public Text lobbyResetButtonText;

    public Button resetAllButton;
    public Button resetUserButton;
    public Button resetLastLoginButton;

    /// <summary>
    /// Returns a new category descriptor carrying this page's title, the admin-only flag and the
    /// resource path its prefab is loaded from.
    /// </summary>
    public static AdminMenu.Category CreateCategory()
    {
        AdminMenu.Category menu = new AdminMenu.Category();
        menu.AdminOnly = true;
        menu.Title = MENU_TITLE;
        menu.PrefabResource = MENU_PREFAB;

        return menu;
    }

    public override void OnOpen()
    {
        base.OnOpen();

        lobbyResetButton.onClick.AddListener(ResetLobbyTutorial);
        resetAllButton.onClick.AddListener(ResetAllSettings);
        resetUserButton.onClick.AddListener(ResetUser);
        resetLastLoginButton.onClick.AddListener(ResetLastLogin);
    }

    private void ResetLobbyTutorial()
    {
        lobbyResetButtonText.color = Color.gray;
        lobbyResetButtonText.text = "Resetting... Wait!";
        lobbyResetButton.interactable = false;

        // Both tutorial counters go back to 0 before the save, so the saved settings carry the
        // reset progress. The button stays disabled until the callback runs and re-enables it.
        TutorialUserSettings.Step = 0;
        TutorialUserSettings.StepInGame = 0;
        GameClient.SaveUserSettings(delegate(bool success)
        {
            lobbyResetButtonText.color = success ? Color.green : Color.red;
            lobbyResetButtonText.text = success ? "Tutorial reset success" : "Tutorial reset failed! Check the logs";
            lobbyResetButton.interactable = true;
        });
    }

    private void ResetAllSettings()
    {
        ISettingsManager settingsManager = GameClient.Instance.UserSettingsManager;

        resetAllButton.interactable = false;
        AdminMenuWidget.GetChild<Text>(resetAllButton.gameObject, "Text").text = "Resetting... Wait!";

        // Defaults are applied locally first and the save then persists them. The button's child
        // "Text" label shows success or failure once the callback fires.
        settingsManager.SetToDefaults();

        GameClient.SaveUserSettings(delegate (bool success)
        {
            AdminMenuWidget.GetChild<Text>(resetAllButton.gameObject, "Text").text = string.Format("Reset All: {0}", success ? "success" : "failed");
            resetAllButton.interactable = true;
        });
    }

    private void ResetUser()
    {
        GameClient.Instance.RequestAdminAction("reset");

        // Both server-side reset buttons stay disabled and no code here re-enables them, which
        // matches the label asking the user to wait for the disconnect.
        resetLastLoginButton.interactable = false;
        resetUserButton.interactable = false;

        AdminMenuWidget.GetChild<Text>(resetUserButton.gameObject, "Text").text = "Resetting User... Please wait until you get disconnected!";
    }

    private void ResetLastLogin()
    {
        GameClient.Instance.RequestAdminAction("resetLastLogin");

        resetLastLoginButton.interactable = false;
        resetUserButton.interactable = false;

        AdminMenuWidget.GetChild<Text>(resetLastLoginButton.gameObject, "Text").text = "Resetting last Login... Please wait until you get disconnected!";
    }
}
