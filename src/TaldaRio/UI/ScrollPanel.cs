/*
 * A ScrollRegion marked with the UIWidget attribute that adds no members of its own.
 */
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static TaldaRio.Extensions.TransformExt;
using static TaldaRio.UI.UITypes;
namespace TaldaRio.UI
{
    [UIWidget]
    public class ScrollPanel : ScrollRegion
    {
    }
}
