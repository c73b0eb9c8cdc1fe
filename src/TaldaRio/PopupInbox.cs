/*
 * Builds the inbox rows once, when the popup wakes, from the messages stored in
 * UserInboxSettings.Messages, skipping expired ones. Each row's action button runs that message's
 * call to action, then removes the row and re-lays the grid. Collect all passes the whole batch to
 * UserInboxSettings.BulkCallToAction with Close as its callback.
 */
using System.Linq;
using TaldaRio.Settings;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The player's inbox: one row per stored message (title, body and its call-to-action button)
    /// and a button that runs the call to action of every message.
    /// </summary>
    public class PopupInbox : Popup
    {
        public GameObject InboxRowPrefab;

        [SerializeField] GridLayout rows;
        [SerializeField] Button buttonClose;
        [SerializeField] Button buttonCollectAll;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonClose.OnTouched = _ => Close();
            buttonCollectAll.OnTouched = _ => UserInboxSettings.BulkCallToAction(null, Close);
            ShowMessages();
        }

        void ShowMessages()
        {
            // Iterates over a list copied from the dictionary values rather than over the
            // dictionary itself.
            foreach (InboxMessageItem message in UserInboxSettings.Messages.Values.ToList())
            {
                // Expired messages get no row but are not removed from Messages here.
                if (message.IsExpired())
                {
                    continue;
                }
                GameObject row = InstantiateObject(InboxRowPrefab, rows.transform);
                GetChildLabel("LabelTitle", row).text = message.LocaleTitle;
                GetChildLabel("LabelBody", row).text = message.LocaleBody;
                Button action = GetChildWidget<Button>("ButtonAction", row);
                action.SetLabel(message.LocaleCaption);
                // Each handler captures this iteration's message and row, so a button acts only on
                // its own message.
                action.OnTouched = _ =>
                {
                    message.CallToAction();
                    Utils.Destroy(row);
                    rows.LayoutLater();
                };
            }
            // One layout pass runs after every row is added, not once per row.
            rows.Layout();
        }

        tk2dTextMesh GetChildLabel(string label, GameObject parent)
        {
            return GetChildWidget<tk2dTextMesh>(label, parent);
        }
    }
}
