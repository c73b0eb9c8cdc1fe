using TaldaRio;
using UnityEngine;

/// <summary>
/// Slider that stops only on the given Values (ascending): the knob snaps to evenly spaced steps,
/// one per value, and the value reported is the one of the step.
/// </summary>
public class DiscreteSlider : Slider
{
    public float[] Values;

    public override void SetValue(float value)
    {
        if (Values == null || Values.Length == 0)
        {
            base.SetValue(value);
            return;
        }

        // The first step at or above value; past the last one, the last.
        int index = Values.Length - 1;
        for (int i = 0; i < Values.Length; i++)
        {
            if (Values[i] >= value)
            {
                index = i;
                break;
            }
        }
        SetStep(index);
    }

    public override void SetProgress(float progress)
    {
        if (Values == null || Values.Length == 0)
        {
            base.SetProgress(progress);
            return;
        }
        SetStep(Mathf.RoundToInt(Mathf.Clamp01(progress) * (Values.Length - 1)));
    }

    void SetStep(int index)
    {
        enabled = true;
        float progress = Values.Length > 1 ? (float)index / (Values.Length - 1) : 0f;
        if (progress == Progress && SliderValue == Values[index])
        {
            return;
        }

        float oldProgress = Progress;
        Progress = progress;
        SliderValue = Values[index];

        if (LabelValue != null)
        {
            LabelValue.text = SliderValue.ToString();
        }
        if (ButtonKnob != null)
        {
            UpdateKnobPosition(Progress);
        }
        if (OnValueChanged != null)
        {
            OnValueChanged(oldProgress, Progress, SliderValue);
        }
    }
}
