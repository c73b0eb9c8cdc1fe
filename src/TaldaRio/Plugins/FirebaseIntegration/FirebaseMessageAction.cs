/*
 * Turns a received Firebase message into an inbox item with a push handle, then decides what to do
 * with it. The constructor copies the message id and data, builds a FirebasePushMessageHandle that
 * parses that data, and forces ShowOnOpen when the user opened the notification. Process reports
 * the message, then either reports expiry, runs the call to action, parks itself as the owner's
 * PendingAction until a game is loaded, or stores the message in the user inbox. CallToAction
 * clears that PendingAction once the handle finishes, when the notification was opened.
 */
using System;
using System.Collections.Generic;
using Firebase.Messaging;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using XUPorterJSON;

namespace TaldaRio.Plugins.FirebaseIntegration
{
    public class FirebaseMessageAction : IFirebaseAction
    {
        private bool notificationOpened;
        private InboxMessageItem message;
        private FirebaseMessaging owner;
        private FirebasePushMessageHandle handle;
        public FirebaseMessageAction(FirebaseMessaging owner,MessageReceivedEventArgs e)
        {
            this.owner = owner;
            this.message = Hashable.CreateOrNull<InboxMessageItem>(new System.Collections.Hashtable(), false);
            message.Id = e.Message.MessageId;
            // Data must be set before the handle is built, because the handle's constructor reads
            // it and fills the item's Title, Body, Icon and Caption.
            message.Data = new Dictionary<string, string>(e.Message.Data);

            this.handle = new FirebasePushMessageHandle(message);
            message.Handle = this.handle;
            this.notificationOpened = e.Message.NotificationOpened;
            // The or-assignment only adds: a showOnOpen flag taken from the data stays true even
            // when the notification was not opened.
            this.handle.ShowOnOpen |= (this.notificationOpened); 
        }

        public bool HasCampaign
        {
            get
            {
                return handle.HasCampaign;
            }
        }

        public void LogMessage(String action)
        {
            // The current UTC time is logged next to Expires so the two can be compared in the
            // log.
            PSLog.L(FirebaseLogCategories.FirebaseMessaging, true).Invoke(PSLog.Format("<push;action:{0},id:{1},data:{2},expires:{3}<{4}>",
                () =>
                    new object[]
                    {action, message.Id, message.Data.toJson(),
                        this.handle.Expires, TimeUtils.GetUtcTimeNow()}));
        }

        public void Process()
        {
            LogMessage("Processed");
            this.handle.Processed();
            // With StoreFCMNotifications on, the opened flag is cleared, so a message that has not
            // expired goes to the inbox instead of running its call to action.
            if (BaseSettings<ProjectSettings>.GetInstance().GameSettings.StoreFCMNotifications)
            {
                this.notificationOpened = false;
            }
            if (message.IsExpired())
            {
                LogMessage("EXPIRED");
                handle.Expired();
            }
            else if (notificationOpened)
            {
              Scene current =  GameController.GetCurrentScene();
               // The call to action runs now only once the game is loaded or the current scene is
               // a game; otherwise this action waits in the owner's PendingAction slot.
               if (owner.GameLoaded || (current != null && current.IsGame))
                {
                    CampaignManager.HTML5CampaignFailed();
                    CallToAction();
                }
                else
                {
                    owner.PendingAction = this;
                }
            }
            else
            {
                UserInboxSettings.AddInboxMessage(message);
            }
        }
        public Boolean CallToAction(Action<Boolean> onFinished = null)
        {
            LogMessage("CTA");
            return this.handle.CallToAction(success =>
            {
                // Process parks this action as PendingAction only on the opened path, so only then
                // is the slot cleared.
                if (this.notificationOpened)
                {
                    this.owner.PendingAction = null;
                }
                onFinished.SafeInvoke(success);
            });
        }

        public bool CanProcess()
        {
            // A missing idUser parses to 0, so messages with no target user, no data or no
            // ShowOnOpen flag are not processable.
            if (this.message.Data == null || this.handle.IdUser == 0L || this.handle.ShowOnOpen == false)
            {
                return false;
            }
            return true;
        }

        public bool IsReady()
        {
            Scene current = GameController.GetCurrentScene();
            // Messages without a target user are ready in any scene; targeted ones wait for a
            // lobby or game scene.
            return (this.handle.IdUser == 0 || (current != null && (current.IsLobby || current.IsGame)));
        }

        public void Ignore()
        {
            LogMessage("IGNORED");
            this.handle.Ignored();
        }
    }
}
