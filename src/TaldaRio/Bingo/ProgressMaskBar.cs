using UnityEngine;

namespace TaldaRio.Bingo
{
    /// <summary>
    /// Power-up loader bar: the "Mask" child is scaled along x to the achieved share of the events.
    /// </summary>
    public class ProgressMaskBar : Node
    {
        Transform mask;
        int amountOfEvents;

        public void Init(int amount)
        {
            mask = GetChildTransform("Mask");
            amountOfEvents = amount;
        }

        public void UpdateProgress(int achieved)
        {
            float fill = amountOfEvents > 0 ? Mathf.Clamp01((float)achieved / amountOfEvents) : 0f;
            mask.localScale = new Vector3(fill, mask.localScale.y, mask.localScale.z);
        }
    }
}
