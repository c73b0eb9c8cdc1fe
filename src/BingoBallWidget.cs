/*
 * Moves a ball along a spline one curve per DoStep call, with curve counting how many steps have
 * begun. Each call first stops the running actions, and once every curve is used it calls
 * OnFinished instead of moving. Init must run before DoStep, since it supplies the spline.
 */
using UnityEngine;
using TaldaRio;

public class BingoBallWidget : BingoBallBase 
{
	private float stepTime;
	
	private int curve;
	
	private BSpline spline;
	
	private NodeAction mainAction;
	private NodeAction rotateAction;
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		
		curve = 0;
	}
	
	public void Init(BSpline spline, int ballNumber, float stepDuration, int ballIndex)
	{
		base.Init(spline, ballNumber, ballIndex);
		
		this.stepTime = stepDuration;
		this.spline = spline;
	}
    
    protected override int GetPresetIndex (int number)
	{
        // Groups numbers in blocks of 18: 1 to 18 give slot 0, 19 to 36 slot 1, 90 slot 4.
        return (number - 1) / 18;
	}
    
	public bool IsStepping ()
	{
		return mainAction != null && !mainAction.HasFinished;
	}
	
	public void DoStep(float stepDuration)
	{
		this.StopAction(mainAction);
		if(rotateAction != null)
		{
			offsetLabel.StopAction(rotateAction);
		}
		
		if(curve == spline.CurveCount) //end
		{
			OnFinished(this);
			return;
		}
		
		stepTime = stepDuration;;
		
		//rotation
		if(curve != 0)
		{
			// From the second step on, the label turns a full circle backward over the step, and
			// its end handler zeroes the angles.
			rotateAction = NodeActionRotateBy.Create(stepTime, -360)
									.OnEnd((n) => 
											{
												offsetLabel.transform.localEulerAngles = new Vector3(0 , 0 , 0);
											});
			offsetLabel.RunAction(rotateAction);
		}
		
		//spline
		Pair<float, float> splineTime = spline.GetCurveTime(curve);
		NodeAction splineAction = NodeActionFollowSpline.Create(stepTime, spline,false, splineTime.First, splineTime.Second)
														 .OnEnd((n) => 
														 {
					 										// Snaps onto the curve's end point so the next step
					 										// starts exactly there.
					 										transform.position = spline.GetPoint(splineTime.Second);
				 										 });
		
		//scale
		if(curve != 0)
		{
			mainAction = NodeActionParallel.Create (splineAction,
													NodeActionScaleTo.Create(stepTime, 0.5f)
													.OnEnd((n) => 
													       {
																transform.localScale = new Vector3(0.5f, 0.5f, 1);
															})
					     							);
		}
		else
		{
			mainAction = splineAction;	
		}
		
		RunAction(mainAction);
		curve++;
	}
}
