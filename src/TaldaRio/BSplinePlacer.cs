/*
 * Spawns copies of the Items prefabs at evenly spaced spline parameters, cycling through Items
 * Frequency times and parenting each copy to this node, either on awake or whenever
 * RefreshPlacements is called.
 */
using UnityEngine;

namespace TaldaRio {
	public class BSplinePlacer : TaldaRio.Node {
		
		public BSpline Spline;
		public int Frequency;
		public bool LookForward;
		public bool PlaceOnAwake;
		public Transform[] Items;
		
		protected override void OnAwake() {
			base.OnAwake();
			if(PlaceOnAwake) {
				RefreshPlacements();
			}
		}
		public void RefreshPlacements() {
			if(Frequency <= 0 ||
				Items == null || Items.Length == 0)
				return;
			
			//Find how far apart the items should be placed on the curve
			float dist = Frequency * Items.Length;
			// An open spline divides by count minus one so the last copy lands on the end: 2 times
			// 3 items gives spacing 0.2, covering 0 to 1. A loop uses 1/6 so no copy repeats the
			// start.
			if(Spline.Loop || dist == 1.0f)
				dist = 1.0f/dist;
			else
				dist = 1.0f/(dist-1.0f);
			
			//Instantiate the items along the curve
			int count = 0;
			for(int i = 0;i < Frequency;i++) {
				for(int j = 0;j < Items.Length;j++) {
					Transform instance = Object.Instantiate<Transform>(Items[j]);
					Vector3 position = Spline.GetPoint(count*dist);
					instance.localPosition = position;
					if(LookForward) {
						instance.LookAt(position + Spline.GetDirection(count*dist));
					}
					instance.parent = transform;
					count++;
				}
			}
		}
	}
}
