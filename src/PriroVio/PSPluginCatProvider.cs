/*
 * Declares the plugin's log categories to the logging system and turns PSPlugin on by default,
 * leaving every other category's default to the base provider.
 */
namespace PriroVio
{
    using System;
    using TaldaRio;
    
    #region PSPluginCatProvider
    public class PSPluginCatProvider : LogCatProvider
    {
        public override Type GetEnumCategories()
        {
            return typeof( PSPluginLogCategories );
        }

        public override bool IsDefaultEnabled( Enum category )
        {
            // The cast assumes the category comes from PSPluginLogCategories, the type that
            // GetEnumCategories reports.
            PSPluginLogCategories pc = (PSPluginLogCategories) category;
            switch( pc )
            {
                case PSPluginLogCategories.PSPlugin:
                return true;

                default:
                break;
            }
            return base.IsDefaultEnabled( category );
        }
    }
    #endregion
}
