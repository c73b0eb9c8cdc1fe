namespace TaldaRio.UI
{
    public static partial class UITypes
    {
        /// <summary>
        /// Marks the UI widgets (UIWidget) apart from the other widgets.
        /// </summary>
        public interface IUIWidget
        {
        }
    }
}
