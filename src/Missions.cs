/*
 * Queues collection notifications and shows them one at a time as widget instances inside lobby or
 * game scenes. On awake the manager asks UIWidgetManager for the widget template through a
 * coroutine, and nothing is shown until OnTemplateInitialized stores it. Each late update checks
 * four things: a template exists, no notification is alive, the queue has data and the current
 * scene is a lobby or game scene. When all hold, it instantiates the template under that scene,
 * dequeues the oldest data and hands it to the widget's Init. ClearNotifications drops everything
 * pending and destroys the one on screen.
 */
using TaldaRio;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Model.Collection;
using TaldaRio.UI;
using UnityEngine;


/// <summary>
/// Values are fixed at construction. Only the counts before and after are stored, and CallOnLaunch
/// stays null unless a callback is passed.
/// </summary>
public class CollectionNotificationData
{
    public Collection Collection { get; private set; }
    public int NumItemsBefore { get; private set; }
    public int NumItemsAfter { get; private set; }

    public System.Action<string> CallOnLaunch { get; private set; }

    public CollectionNotificationData(Collection collection, int numItemsBefore, int numItemsAfter, System.Action<string> callOnLaunch = null)
    {
        Collection = collection;
        NumItemsBefore = numItemsBefore;
        NumItemsAfter = numItemsAfter;
        CallOnLaunch = callOnLaunch;
    }
}

internal class CollectionsNotificationsManager : PersistentSingleton<CollectionsNotificationsManager, ShowInHierarchy>
{
    /// <summary>
    /// First in, first out: notifications appear in the order AddNotification received them.
    /// </summary>
    private Queue<CollectionNotificationData> notificationsQueue = new Queue<CollectionNotificationData>();

    /// <summary>
    /// The instance now on screen. While it exists no other is spawned, and once it is destroyed
    /// Unity's null comparison treats it as null, which frees the slot.
    /// </summary>
    private GameObject notification;
    protected GameObject template;

    protected override void OnAwake()
    {
        base.OnAwake();

        InitializeTemplate();
    }

    protected override void OnLateUpdate()
    {
        base.OnLateUpdate();

        if (template != null && notification == null)
        {
            if(notificationsQueue.Count > 0)
            {
                if (GameController.GetCurrentScene() != null)
                {
                    // In any other scene the data stays queued until a lobby or game scene becomes
                    // current.
                    if (GameController.GetCurrentScene() as BaseLobbyScene || GameController.GetCurrentScene() as BaseGameScene)
                    {   
                        notification = Instantiate(template, GameController.GetCurrentScene().transform);
                        var widget = notification.GetComponent<CollectionNotificationWidget>();

                        var data = notificationsQueue.Dequeue();
                        widget.Init(data);
                    }
                }
            }
        }
    }

    private void InitializeTemplate()
    {
        if (template == null)
        {
            // Loading is asynchronous and runs on GameController's coroutine host. The template
            // stays null until the callback fires.
            GameController.Instance.StartCoroutine(UIWidgetManager.Instance.LoadTemplate(typeof(CollectionNotificationWidget), OnTemplateInitialized));
        }
    }

    private void OnTemplateInitialized(GameObject template)
    {
        this.template = template;

        // A null template is only logged. template then stays null, so OnLateUpdate never shows
        // anything.
        if (template != null)
        {
            PSLog.D(CommonLogCategories.UI).Invoke(PSLog.Format("MissionsNotifications Template initialized!"));
        }
        else
        {
            PSLog.E(CommonLogCategories.UI).Invoke(PSLog.Format("Failed to initialize element template for MissionsNotifications. Check log for details!"));
        }
    }
    
    public void AddNotification(CollectionNotificationData notification)
    {
        notificationsQueue.Enqueue(notification);
    }

    public void ClearNotifications()
    {
        notificationsQueue.Clear();

        if(notification != null)
        {
            // Running node actions are stopped before the object is destroyed.
            notification.GetComponent<Node>().StopAllActions();
            Utils.Destroy(notification);
        }
    }
}
