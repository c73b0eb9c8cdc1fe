/*
 * Shows a count badge that plays a scale animation each time the count changes, and parses the
 * label back for reads.
 */
using TaldaRio.Extensions;
using System;
using UnityEngine;

namespace TaldaRio
{
	public class NotificationIcon : Node
	{
		[Header( "Notifications" )]
		public float AnimScale = 0.5f;

		private tk2dTextMesh labelCount = null;

		private int oldCount = -1;

		public NotificationIcon()
		{
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			CacheUI();
		}

		private void CacheUI()
		{
			if( labelCount == null )
			{
				labelCount = GetChildWidget<tk2dTextMesh>( "LabelCount" );
			}
		}

		public void SetCount( int count )
		{
			if( oldCount != count )
			{
				CacheUI();

				// oldCount starts at -1, so only a change from an earlier count of 0 pops the icon
				// in from zero scale; any other change, including the first, shrinks it to 0.25
				// and bounces it back.
				bool init = oldCount == 0;

				if( init )
				{
					this.transform.localScale = Vector2.zero;
					RunAction( NodeActionScaleTo.Create( 0.25f, AnimScale, AnimScale, false ).SetInterpolator( Interpolator.BounceOutInst ) );
				}
				else
				{
					var hide = NodeActionScaleTo.Create( 0.125f, 0.25f, 0.25f, false ).SetInterpolator( Interpolator.LinearInst );
					var show = NodeActionScaleTo.Create( 0.125f, AnimScale, AnimScale, false ).SetInterpolator( Interpolator.BounceOutInst );

					RunAction( NodeActionSequence.Create( hide, show ) );
				}

				oldCount = count;
				labelCount.text = count.ToString();
			}
		}

		public int GetCount()
		{
			try
			{
				// The count is read back from the label text; if parsing fails, a warning is
				// logged and 0 is returned.
				var number = Convert.ToInt32( labelCount.text );
				return number;
			}
			catch( Exception e )
			{
				PSLog.W( CommonLogCategories.UI, true )( PSLog.Format( "Failed to get notification count, returning 0 intsead. {0}", e ) );
				return 0;
			}
		}
	}
}
