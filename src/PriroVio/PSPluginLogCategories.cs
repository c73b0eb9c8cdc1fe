/*
 * Names the logging categories used by the plugin, push controller and inbox.
 */
namespace PriroVio
{
    public enum PSPluginLogCategories
    {
        PSPlugin,
        PushController,
        Inbox
    }
}
