/*
 * Persistent debug overlay that wires buttons to client, network and store toggles and shows a
 * live diagnostics text. OnAwake finds each child widget by name, attaches its click handler, then
 * calls UpdateButtonState once so the labels match the current state. Each toggle handler flips a
 * flag on GameClient or StoreController and then calls UpdateButtonState again, because the labels
 * are refreshed only there. The info label is rebuilt every frame in Update with environment,
 * time, device, Facebook and SmartFox details. Hiding moves the toggle button and rotates its
 * label.
 */
using Facebook.Unity;
using TaldaRio.AdminCommands;
using TaldaRio.Extensions;
using Sfs2X.Entities;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TaldaRio
{
    public class OldAdminMenu : PersistentSingleton<OldAdminMenu, ShowInHierarchyNoSpawn>
    {
        private Transform mainPanel;
        private UnityEngine.UI.Button buttonHideShow;
        private Text labelHideShow;
        private UnityEngine.UI.Button buttonClose;
        private UnityEngine.UI.Button buttonButtonAdminServer;
        private Text labelAdminServer;
        private UnityEngine.UI.Button buttonLogger;
        private Text labelLogger;
        private UnityEngine.UI.Button buttonSFSLog;
        private Text labelSFSLog;
        private UnityEngine.UI.Button buttonFSFDebug;
        private Text labeFSFDebug;
        private UnityEngine.UI.Button buttonKillConnection;
        private UnityEngine.UI.Button buttonDebugFailPurchases;
        private Text labelDebugFailPurchases;
        private UnityEngine.UI.Button buttonDebugBreakSignature;
        private Text labelDebugBreakSignature;
        private UnityEngine.UI.Button buttonVerifyPurchases;
        private Text labelInfo;
        private UnityEngine.UI.Button buttonProvidersStatus;
        private UnityEngine.UI.Button buttonShowAd;
        private InputField inputAdProvider;
        /// <summary>
        /// Starts true to match the panel's initial visible state. Toggle flips it and uses it to
        /// choose the button position and label rotation.
        /// </summary>
        private bool showing = true;
        private Vector3 initialPos;

        public string SortingLayer = "System popups";
        public int SortingOrder = 1000;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Widgets
            mainPanel = node.GetChildTransform("MainPanel");
            // Every widget is found by its child name, so these strings must match the names in
            // the hierarchy.
            buttonHideShow = node.GetChildWidget<UnityEngine.UI.Button>("ButtonHideShow");
            buttonHideShow.onClick.AddListener(() => { Toggle(); });
            // This position, (0, -300), is the one Toggle uses for the shown state, which keeps
            // the button consistent with showing starting as true.
            buttonHideShow.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, -300f, 0f);
            labelHideShow = node.GetChildWidget<Text>("LabelHideShow");
            buttonClose = node.GetChildWidget<UnityEngine.UI.Button>("ButtonClose");
            buttonClose.onClick.AddListener(() => { Close(); });

            buttonButtonAdminServer = node.GetChildWidget<UnityEngine.UI.Button>("ButtonAdminServer");
            buttonButtonAdminServer.onClick.AddListener(() => { ToggleAdminServer(); });
            labelAdminServer = node.GetChildWidget<Text>("LabelAdminServer");

            buttonLogger = node.GetChildWidget<UnityEngine.UI.Button>("ButtonLogger");
            buttonLogger.onClick.AddListener(() => { ToggleLogger(); });
            labelLogger = node.GetChildWidget<Text>("LabelLogger");

            buttonSFSLog = node.GetChildWidget<UnityEngine.UI.Button>("ButtonSFSLog");
            buttonSFSLog.onClick.AddListener(() => { ToggleSFSLog(); });
            labelSFSLog = node.GetChildWidget<Text>("LabelSFSLog");

            buttonFSFDebug = node.GetChildWidget<UnityEngine.UI.Button>("ButtonFSFDebug");
            buttonFSFDebug.onClick.AddListener(() => { ToggleSFSDebug(); });
            labeFSFDebug = node.GetChildWidget<Text>("LabeFSFDebug");

            buttonKillConnection = node.GetChildWidget<UnityEngine.UI.Button>("ButtonKillConnection");
            buttonKillConnection.onClick.AddListener(() => { KillConnection(); });

            buttonDebugFailPurchases = node.GetChildWidget<UnityEngine.UI.Button>("ButtonDebugFailPurchases");
            buttonDebugFailPurchases.onClick.AddListener(() => { ToggleFailPurchases(); });
            labelDebugFailPurchases = node.GetChildWidget<Text>("LabelDebugFailPurchases");

            buttonDebugBreakSignature = node.GetChildWidget<UnityEngine.UI.Button>("ButtonDebugBreakSignature");
            buttonDebugBreakSignature.onClick.AddListener(() => { ToggleBreakSignature(); });
            labelDebugBreakSignature = node.GetChildWidget<Text>("LabelDebugBreakSignature");

            buttonVerifyPurchases = node.GetChildWidget<UnityEngine.UI.Button>("ButtonVerifyPurchases");
            buttonVerifyPurchases.onClick.AddListener(() => { VerifyPurchases(); });
                       
            // Registered through the OnButtonClick helper, so this button needs no field of its
            // own.
            OnButtonClick("ButtonShowAd", ShowAd);
            inputAdProvider = node.GetChildWidget<InputField>("InputAdProvider");
            labelInfo = node.GetChildWidget<Text>("LabelInfo");

            // Last actions
            UpdateButtonState();
        }

        /// <summary>
        /// Looks up a button by child name and adds the action as a click listener in one step.
        /// </summary>
        private void OnButtonClick(string buttonName, UnityEngine.Events.UnityAction action)
        {
            UnityEngine.UI.Button b = node.GetChildWidget<UnityEngine.UI.Button>(buttonName);
            b.onClick.AddListener(action);
        }

        public void Toggle()
        {
            // Unity's implicit bool check: if the panel was not found or has been destroyed,
            // nothing happens and showing is left unchanged.
            if(mainPanel)
            {
                showing = !showing;

                mainPanel.SetActive(showing);
                // Shown state puts the button at y -300 with the label rotated 90 degrees. Hidden
                // state puts it at y -25 with the label at -90 degrees.
                buttonHideShow.GetComponent<RectTransform>().anchoredPosition = showing ? new Vector3(0f, -300f, 0f) : new Vector3(0f, -25f, 0f);
                labelHideShow.GetComponent<RectTransform>().rotation = Quaternion.Euler(0f, 0f, showing ? 90 : -90);
            }
        }

        public void Close()
        {
            // Only clears the static flag on GameClient; this object does not hide or destroy
            // itself here.
            GameClient.EnableAdminMenu = false;
        }

        private void Update()
        {
            // The diagnostics text is rebuilt every frame so the time and connection values stay
            // current.
            UpdateInfoPanel();
        }

        private void ToggleAdminServer()
        {
            // Starts the admin server when inactive and stops it otherwise. The label refresh
            // afterwards also re-evaluates whether the logger button is clickable, since that
            // depends on the server state.
            if (!GameClient.Instance.IsAdminServerActive())
            {
                GameClient.Instance.StartAdminServer();
            }
            else
            {
                GameClient.Instance.StopAdminServer();
            }

            UpdateButtonState();
        }

        private void ToggleLogger()
        {
            GameClient.Instance.ToggleRemoteLog();

            UpdateButtonState();
        }

        private void ToggleSFSLog()
        {
            // The SFS log flag is a static on GameClient, so it is flipped directly rather than
            // through the instance.
            GameClient.EnableSFSLog = !GameClient.EnableSFSLog;

            UpdateButtonState();
        }

        private void ToggleSFSDebug()
        {
            GameClient.Instance.ToggleSmartfoxDebug();

            UpdateButtonState();
        }

        private void KillConnection()
        {
            // Sends a KillConnection admin command through GameClient. No label or button state
            // changes here.
            GameClient.Instance.SendAdminCommand(new AdminCommands.AdminCommand(AdminCommandType.KillConnection));
        }

        private void ToggleFailPurchases()
        {
            // Flips the store's validation debug flag. UpdateButtonState then names the next
            // action, so the label reads "Disable" while the flag is on.
            StoreController.Instance.FailValidation = !StoreController.Instance.FailValidation;
            UpdateButtonState();
        }

        private void ToggleBreakSignature()
        {
            StoreController.Instance.BreakSignatureValidation = !StoreController.Instance.BreakSignatureValidation;
            UpdateButtonState();
        }

        private void VerifyPurchases()
        {
            // Verifies pending receipts first, then asks Unity IAP to restore purchases.
            StoreController.Instance.VerifyPendingReceipts();
            StoreController.Instance.unityIap.RestorePurchases();
        }

        private void ShowAd()
        {
        }

        private void UpdateInfoPanel()
        {
            // Builds the whole text anew on each call. Sections are separated by blank lines, and
            // each entry is its own line starting with " - ".
            StringBuilder sb = new StringBuilder();
            sb.Append("GENERAL:");
            sb.AppendFormat("\n - Env: {0}", ProjectSettings.GetEnvironmentLabel());
            sb.AppendFormat("\n - Platform: {0}", ProjectSettings.GetPlatformLabel());
            sb.AppendFormat("\n - Locale: {0}", Locales.Instance.LocaleCode);
            sb.AppendFormat("\n - ParentName: {0}", ProjectSettings.GetParentName());
            sb.AppendFormat("\n - GameName: {0}", ProjectSettings.GetGameName());
            sb.AppendFormat("\n - Game Host: {0}", ProjectSettings.GetGameHost());
            sb.AppendFormat("\n - Admin Port: {0}", 5050);
            sb.AppendFormat("\n - PublicIp: {0}", NetUtils.GetPublicIp());
            sb.AppendFormat("\n - PrivateIp: {0}", NetUtils.GetPrivateIp());
            sb.AppendFormat("\n - Version: v{0} [{1}]", GameClient.Instance.GameVersionLabel, GameClient.Instance.GameVersion);
            sb.AppendFormat("\n - IdUser: {0}", GameClient.Instance.IdUser);
            sb.AppendFormat("\n - Chat Active: {0}", GameClient.Instance.ChatSubscribed);
            sb.AppendFormat("\n - Unity version: {0}", Application.unityVersion);

            sb.Append("\n\nTIME:");
            // One timestamp is taken and reused, so the client time and the adjusted server time
            // describe the same moment.
            long now = TimeUtils.CurrentTimeMillis();
            sb.AppendFormat("\n - Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(now).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.ServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            // Adjusted server time is the client clock minus TimeOffset. With now at 1,000,000 ms
            // and an offset of 2,000 ms, the line shows the instant at 998,000 ms.
            sb.AppendFormat("\n - Adjusted Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(now - GameClient.Instance.TimeOffset).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Raw Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawClientTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Raw Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Offset secs: {0}", GameClient.Instance.TimeOffsetSeconds);

            sb.Append("\n\nDEVICE:");
            sb.AppendFormat("\n - DPI: {0}", Screen.dpi);
            sb.AppendFormat("\n - Resolution: {0}x{1}", Screen.width, Screen.height);
            sb.AppendFormat("\n - ttk2d Platform: {0}", tk2dSystem.CurrentPlatform);
            sb.AppendFormat("\n - Memory: {0}", SystemInfo.systemMemorySize);
            sb.AppendFormat("\n - GPU Memory: {0}", SystemInfo.graphicsMemorySize);
            sb.AppendFormat("\n - CPU: {0} ({1})", SystemInfo.processorType, SystemInfo.processorCount);
            sb.AppendFormat("\n - Model: {0} ({1} - {2})", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType);
            sb.AppendFormat("\n - UID: {0}", SystemInfo.deviceUniqueIdentifier);
            sb.AppendFormat("\n - OS: {0}", SystemInfo.operatingSystem);

            sb.Append("\n\nFACEBOOK:");
            sb.AppendFormat("\n - AppId: {0}", GameController.Instance.FacebookAppId);

            sb.Append("\n\nSMARTFOX:");
            sb.AppendFormat("\n - Connected: {0}", GameClient.Instance.IsConnected);
            sb.AppendFormat("\n - Debug: {0}", GameClient.Instance.IsSmartfoxDebug());
            sb.AppendFormat("\n - Host: {0}:{1}", GameClient.Instance.GetSmartfoxIP(), GameClient.Instance.GetSmartfoxPort());
            sb.AppendFormat("\n - Version: {0}", GameClient.Instance.GetSmartfoxVersion());
            sb.AppendFormat("\n - Zone: {0}", GameClient.Instance.GetSmartfoxZone());
            sb.AppendFormat("\n - Connection mode: {0}", GameClient.Instance.GetSmartfoxConnectionMode());
            Room room = GameClient.Instance.GetLastJoinedRoom();
            // When no room has been joined, the null room is shown as "---".
            sb.AppendFormat("\n - Room: {0}", room == null ? "---" : room.Name);

            sb.Append("\n\nADVERTISING:");

            labelInfo.text = sb.ToString();
        }

        private void UpdateButtonState()
        {
            // Each label names the action the next click will take, so it reads "Stop" or
            // "Disable" while the feature is active.
            labelAdminServer.text = (!GameClient.Instance.IsAdminServerActive() ? "Start" : "Stop") + " Service";
            labelLogger.text = (!GameClient.Instance.IsRemoteLogActive() ? "Start" : "Stop") + " Logger";
            labelSFSLog.text = (!GameClient.EnableSFSLog ? "Start" : "Stop") + " SFS Log";
            labeFSFDebug.text = (!GameClient.Instance.IsSmartfoxDebug() ? "Enable" : "Disable") + " SFS Debug";
            labelDebugFailPurchases.text = (!StoreController.Instance.FailValidation ? "Enable" : "Disable") + " Fail Purchases";
            labelDebugBreakSignature.text = (!StoreController.Instance.BreakSignatureValidation ? "Enable" : "Disable") + " Break Signature";

            // The logger button is clickable only while the admin server runs, and this is
            // re-checked only when UpdateButtonState is called.
            buttonLogger.interactable = GameClient.Instance.IsAdminServerActive();
        }
    }
}
