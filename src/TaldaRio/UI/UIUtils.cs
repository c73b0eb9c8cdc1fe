/*
 * Reports every platform as mobile; IsMobilePlatform returns true unconditionally.
 */
namespace TaldaRio.UI
{
    public static class UIUtils
    {
        public static bool IsMobilePlatform()
        {
            return true;
        }
    }
}
