/*
 * Queues mission notification data and shows the entries one at a time as
 * MissionNotificationWidget instances. On awake it asks UIWidgetManager to load the widget
 * template in a coroutine started on GameController, and the callback stores the template. Each
 * late update can take one entry off the queue, instantiate the template under the current scene
 * and hand the entry to the widget's Init. Entries added before the template arrives, or while a
 * notification is showing, wait in FIFO order.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.UI;
using UnityEngine;

namespace TaldaRio
{
    internal class MissionsNotificationsManager : PersistentSingleton<MissionsNotificationsManager, ShowInHierarchy>
    {
        protected GameObject template = null;
        private GameObject notification = null;
        private Queue<MissionNotificationData> notificationsQueue = new Queue<MissionNotificationData>();

        protected override void OnAwake()
        {
            base.OnAwake();

            InitializeTemplate();
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // A new notification appears only after the previous GameObject is destroyed, because
            // Unity's null comparison treats destroyed objects as null. Scenes other than lobby or
            // game scenes leave the queue untouched.
            if (template != null && notification == null && notificationsQueue.Count > 0 && GameController.GetCurrentScene() != null)
            {
                bool isBaseScene = GameController.GetCurrentScene() as BaseLobbyScene || GameController.GetCurrentScene() as BaseGameScene;
                if (isBaseScene)
                {
                    if (GameController.GetCurrentScene() != null)
                    {
                        notification = Object.Instantiate(template, GameController.GetCurrentScene().transform);
                    }
                    else
                    {
                        notification = Object.Instantiate(template);
                    }
                    var notificationWidget = notification.GetComponent<MissionNotificationWidget>();
                    var missionNotificationData = notificationsQueue.Dequeue();
                    notificationWidget.Init(missionNotificationData);
                }
            }
        }

        private void InitializeTemplate()
        {
            if (template == null)
            {
                // Loading is asynchronous. Until OnTemplateInitialized runs, template stays null
                // and OnLateUpdate shows nothing.
                GameController.Instance.StartCoroutine(UIWidgetManager.Instance.LoadTemplate(typeof(MissionNotificationWidget), OnTemplateInitialized));
            }
        }

        private void OnTemplateInitialized(GameObject template)
        {
            // The result is stored even when it is null, so after a failed load nothing is ever
            // shown.
            this.template = template;
            if (template != null)
            {
                PSLog.D(CommonLogCategories.UI).Invoke(PSLog.Format("MissionsNotifications Template initialized!"));
            }
            else
            {
                PSLog.E(CommonLogCategories.UI).Invoke(PSLog.Format("Failed to initialize element template for MissionsNotifications. Check log for details!"));
            }
        }

        public void AddNotification(MissionNotificationData notification)
        {
            // Only enqueues. Display happens later in OnLateUpdate.
            notificationsQueue.Enqueue(notification);
        }
    }
}
