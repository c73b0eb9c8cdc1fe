/*
 * RemoteSprite subclass that adds only a Loop flag, shown under a Video Settings inspector header.
 */
using System;
using UnityEngine;

namespace TaldaRio.UI
{
    [Obsolete("[Experimental] RemoteVideo is still WIP. Use at your own risk!")]
    public class RemoteVideo : RemoteSprite
    {
        [Header("Video Settings")]
        public bool Loop;
    }
}
