/*
 * Returns whatever category list the given provider builds, with no caching or changes.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public static class LogCatFactory
    {
        public static List<LogCatItem> GetCategories(ILogCatProvider provider)
        {
            return provider.GetCategories();
        }
    }
}
