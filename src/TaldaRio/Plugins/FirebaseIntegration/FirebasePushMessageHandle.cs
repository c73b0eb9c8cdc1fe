/*
 * Reads a push message's data dictionary into a promo code, target user, expiry, flags and the
 * inbox item's display text, and performs its call to action. CallToAction chains the promo step
 * and then the campaign step through callbacks and reports both results combined. Each step that
 * has nothing to do reports success at once so the chain continues. Processed, Ignored, Expired
 * and CallToAction each post a stat to a REST path built from game name, platform and stat name,
 * with the raw data as JSON body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.REST;
using TaldaRio.REST.Minigames;
using TaldaRio.Settings;
using XUPorterJSON;

namespace TaldaRio.Plugins.FirebaseIntegration
{
    public class FirebasePushMessageHandle : IInboxMessageHandle
    {
        private InboxMessageItem owner;
        public string Promo;
        public long IdUser;
        public DateTime? Expires;
        public Boolean ShowOnOpen;
        public Boolean HasCampaign;

        public FirebasePushMessageHandle(InboxMessageItem item)
        {
            this.owner = item;
            if (owner.Data != null)
            {
                // Missing keys fall back to the given defaults; an idUser of 0 means the message
                // targets no user.
                this.Promo = owner.Data.GetData("psPromo",string.Empty);
                this.IdUser = owner.Data.GetData("idUser", 0L);

                // An unparsable expiresUTC leaves Expires null, so the message never counts as
                // expired.
                try
                {
                    this.Expires = TimeUtils.GetUtcTimeFromString(owner.Data.GetData("expiresUTC",string.Empty));
                } catch (FormatException) { }
                this.ShowOnOpen = owner.Data.GetData("showOnOpen",false);
                // Only the key's presence is checked here; DoCampaign sends the whole data set
                // along.
                this.HasCampaign = owner.Data.ContainsKey("campaignData");
                owner.Title = owner.Data.GetData("title", string.Empty);
                owner.Body = owner.Data.GetData("body", string.Empty);
                owner.Icon = owner.Data.GetData("icon", string.Empty);
                owner.Caption = owner.Data.GetData("caption", string.Empty);
            }

        }
        public InboxMessageType Type
        {
            get { return InboxMessageType.Push; }
        }
        public bool IsExpired
        {
            // Expired only when an expiry exists and lies strictly before the current UTC time.
            get { return Expires.HasValue && DateTime.Compare((DateTime)Expires, TimeUtils.GetUtcTimeNow()) < 0; }
        }
        public Boolean HasGift
        {
            get { return StringUtils.IsValid(Promo); }
        }

        private void DoCampaign(Action<Boolean> onFinished = null)
        {
            if (!this.HasCampaign)
            {
                onFinished.SafeInvoke(true);
                return;
            }
            // The data is round-tripped through JSON to get the Hashtable that KnockDecisionPoint
            // takes.
            var json = owner.Data.toJson();
            Hashtable data = MiniJsonExtensions.hashtableFromJson(json);

            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.PUSH, data, onFinished);
        }

        private void DoPromo(Action<Boolean> onFinished = null)
        {
            if (!StringUtils.IsValid(Promo))
            {
                onFinished.SafeInvoke(true);
                return;
            }
            // A request error reports false; a response with no benefits reports true without
            // opening a popup.
            FastPromoApiRequest.OpenPromo(Promo, response =>
            {
                List<BenefitWrapper> benefits = new List<BenefitWrapper>();
                // Benefits are expanded by Quantity: benefit A with quantity 2 and B with quantity
                // 1 give the list A, A, B.
                for (int b = 0; b < response.FastPromo.Benefits.Count; b++)
                {
                    for (int c = 0; c < response.FastPromo.Benefits[b].Quantity; c++)
                    {
                        benefits.Add(response.FastPromo.Benefits[b].Benefit);
                    }
                }
                if (benefits.Count > 0)
                {
                    // With a popup shown, onFinished fires only when the popup closes, not when it
                    // opens.
                    Action<PopupPromo> openPopup = popup =>
                    {
                        popup.Init(benefits);
                        popup.OnClosed += p => onFinished.SafeInvoke(true);
                    };
                    string popUpName = nameof(PopupPromo);
                    // The game popup variant is used when one is registered under the PopupPromo
                    // name; otherwise the regular popup opens.
                    if (Redirector.PopupGameExists(popUpName))
                    {
                        GameController.Instance.CurrentScene.OpenPopupGame(openPopup,null,null, popUpName);
                    }
                    else
                    {
                        GameController.Instance.CurrentScene.OpenPopup(openPopup);
                    }
                }
                else
                {
                    onFinished.SafeInvoke(true);
                }
            }, error => { onFinished.SafeInvoke(false); });
        }

        public bool CallToAction(Action<Boolean> onFinished = null)
        {
            DoPromo((success) =>
            {
                DoCampaign((success2) =>
                {
                    // True only when both steps succeed; a failed promo still lets the campaign
                    // step run.
                    onFinished.SafeInvoke(success&&success2);
                });
            });
            // The CTA stat is posted right after the chain starts, without waiting for it, and the
            // method always returns true.
            sendStat(FirebasePushStat.CTA);
            return true;
        }

        public void Processed()
        {
            sendStat(FirebasePushStat.PROCESSED);
        }
        public void Ignored()
        {
            sendStat(FirebasePushStat.IGNORED);
        }
        public void Expired()
        {
            sendStat(FirebasePushStat.EXPIRED);
        }

        private void sendStat(FirebasePushStat stat)
        {
            // For the CTA stat the path ends in "/stat/CTA", the enum name from ToString.
            string url = "/fcm/{0}/{1}/stat/{2}".Fmt(ProjectSettings.GetGameName(),ProjectSettings.GetPlatformLabel(),
                stat.ToString());
            RESTClient.Post(url, null, owner.Data.toJson());
        }
    }
}
