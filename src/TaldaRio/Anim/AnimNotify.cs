using System;
using UnityEngine;

namespace TaldaRio.Anim
{
	/// <summary>
	/// Listens on its AnimationEventManager for the animation event named NotifyName (any case) and
	/// raises OnNotify; a TriggerOnce notify fires once until it is reset.
	/// </summary>
	public class AnimNotify : MonoBehaviour
	{
		public string NotifyName;
		public string Tag;
		public bool TriggerOnce;

		public Action<AnimNotify> OnNotify;

		public AnimationEventManager Manager { get; private set; }

		private bool triggered;

		public void Init(AnimationEventManager manager)
		{
			Manager = manager;
		}

		public bool CanTriggerNotify(string notifyName)
		{
			return !(TriggerOnce && triggered) && string.Equals(NotifyName, notifyName, StringComparison.OrdinalIgnoreCase);
		}

		public virtual void TiggerNotify()
		{
			triggered = true;
			if (OnNotify != null)
				OnNotify(this);
		}

		public virtual void ResetNotify()
		{
			triggered = false;
		}
	}
}
