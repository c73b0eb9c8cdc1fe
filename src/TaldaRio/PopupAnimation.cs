/*
 * Serializable setting for a popup animation: its kind, its duration and which interpolator to
 * use, mapped from an enum to the shared Interpolator instances.
 */
using UnityEngine;

namespace TaldaRio
{
	[System.Serializable]
	public class PopupAnimation
	{
		public enum AnimationType
		{
			None,
			Animation_Scale,
			Animation_Fade
		};

		public enum InterpolatorType
		{
			None,
			Elastic06OutInst,
			Elastic06InInst,
			FadeInst,
			LinearInst
		}

		[SerializeField]
		public AnimationType Type;

		[SerializeField]
		public float Duration;

		[SerializeField]
		InterpolatorType InterType;

		public PopupAnimation( AnimationType type, float duration, InterpolatorType interpolator )
		{
			Type = type;
			Duration = duration;
			InterType = interpolator;
		}

		public Interpolator Interpolator 
		{
			get{ return GetInterpolator(); }
			// The setter does nothing; reads always map InterType again.
			private set{}
		}

		public Interpolator GetInterpolator()
		{
			switch( InterType )
			{
			case InterpolatorType.Elastic06OutInst:
				return Interpolator.Elastic06OutInst;
			case InterpolatorType.Elastic06InInst:
				return Interpolator.Elastic06InInst;
			case InterpolatorType.FadeInst:
				return Interpolator.FadeInst;
			case InterpolatorType.LinearInst:
				return Interpolator.LinearInst;
			}

			// InterpolatorType.None yields null.
			return null;
		}
	}
}
