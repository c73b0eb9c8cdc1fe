/*
 * Creates the web view implementation by reflection, passing the Hashtable to its constructor.
 */
using System;
using System.Collections;
using TaldaRio;
using UnityEngine;

namespace TaldaRio.WebViewSDK
{
    public static class WebViewFactory
    {
        private static Type GetWebViewClass()
        {
            return typeof(UniWebViewWrapper);
        }

        public static IWebView CreateWebView(Hashtable args)
        {
            // The chosen type must have a public constructor that takes a single Hashtable.
            return (IWebView)Activator.CreateInstance(GetWebViewClass(), new object[] { args });
        }
    }
}
