/*
 * Pins the chosen world position axes, world rotation Euler angles and local scale of its object
 * to stored initial values. It registers with GameController on awake and then reapplies the locks
 * on every late-update callback.
 */
using UnityEngine;

namespace TaldaRio
{
	public class LockTransfom : Node {
		public bool LockPositionX = false;
		public bool LockPositionY = false;
		public bool LockPositionZ = false;
		public bool LockRotationX = false;
		public bool LockRotationY = false;
		public bool LockRotationZ = false;
		public bool LockScale = false;

		protected override void OnAwake()
		{
			base.OnAwake();
			GameController.RegisterUpdateCallback(this, true, false);
		}
		
		protected override void OnLateUpdate() {
			base.OnLateUpdate();
			
			if(LockPositionX || LockPositionY || LockPositionZ) {
				transform.position = new Vector3(LockPositionX ? InitialPositionAbsolute3.x : transform.position.x, LockPositionY ? InitialPositionAbsolute3.y : transform.position.y, LockPositionZ ? InitialPositionAbsolute3.z : transform.position.z);
			}
			if(LockRotationX || LockRotationY || LockRotationZ) {
				// Rotation is rebuilt from Euler angles that mix locked initial angles with
				// current ones, so an unlocked axis keeps the angle Unity reports when it
				// decomposes the current rotation.
				transform.rotation = Quaternion.Euler(LockRotationX ? InitialRotationAbsolute.eulerAngles.x : transform.rotation.eulerAngles.x, LockRotationY ? InitialRotationAbsolute.eulerAngles.y : transform.rotation.eulerAngles.y, LockRotationZ ? InitialRotationAbsolute.eulerAngles.z : transform.rotation.eulerAngles.z);
			}
			if(LockScale) {
				transform.localScale = InitialScale;
			}
		}
	}
}
