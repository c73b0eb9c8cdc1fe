/*
 * Shows a number in a label and animates it toward a new target over Duration seconds.
 * SetNextValue starts an animation from the previous target, OnUpdate advances and formats the
 * value each frame until it arrives, and ForceValue jumps to a value with no animation.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using UnityEngine;
public class LabelAnimatedNumber : Label
{
    public float Duration = 1F;
    public int Decimals = 0;

    public float BumpOriginalScale = 1;
    public float BumpScale = 0.2f;
    public bool BumpAnimation = false;
	
	/// <summary>
	/// Seconds elapsed in the current animation, reset to zero by SetNextValue.
	/// </summary>
	private float currentUpdate = 0;
    
    private double value = 0;
	private double nextValue = 0;
	
	public Action OnNextValueFinished;
	public Action OnValueUpdated;

    protected override void OnStart() {
		base.OnStart();
		GameController.RegisterUpdateCallback(this, false);
        text = value.ToStringLocale(0);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // With Duration 1 and 0.5 seconds elapsed, t is 0.5; once currentUpdate reaches Duration,
        // t clamps to 1, the text shows the formatted target, and OnNextValueFinished fires.
        if (Duration > 0) {
            float t = Mathf.Clamp01(currentUpdate / Duration);
            double newValue = Utils.Lerpd(value, nextValue, t);
            string newText = newValue.ToStringLocale(Decimals);
            
            // OnValueUpdated fires only when the displayed text changes, not on every frame.
            if (OnValueUpdated != null && !text.Equals(newText, StringComparison.InvariantCultureIgnoreCase)) {
                OnValueUpdated();
            }
            
            text = newText;
            
            enabled = t < 1;
            
            if (enabled){
                currentUpdate += Time.deltaTime;
            }else{
                if (OnNextValueFinished != null){
                    OnNextValueFinished();
                }
            }
            
        }else{
            enabled = false;
            text = nextValue.ToStringLocale(Decimals);
            if (OnNextValueFinished != null){
                OnNextValueFinished();
            }  
        }
    }
    
    public override bool CanUpdate(){
         return base.CanUpdate();
    }
    
    public void SetNextValue(int newValue){
        SetNextValue((long)newValue);
    }
	
	public void SetNextValue(long newValue){
		// The animation starts from the previous target, not from any value still shown partway
		// through, and the same target twice does not restart it.
		if (nextValue != newValue){
            value = nextValue;
			nextValue = newValue;
			currentUpdate = 0;
			
            enabled = true;
		}
	}
	
	public void ForceValue(long newValue){
		value = newValue;
		nextValue = newValue;
		text = newValue.ToStringLocale();
        enabled = false;
	}
}
