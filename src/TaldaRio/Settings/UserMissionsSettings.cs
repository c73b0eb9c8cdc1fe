/*
 * Keeps the user's mission list together with the current decision point, period start and cancel
 * count, all set by the server-driven UpdateUserMissions. New missions either take over the
 * position of a mission that disappeared or go after the highest position. Both update entry
 * points notify listeners, save device settings and then sync, and log the list for diagnosis. The
 * period, empty-slot and cancellation helpers read DecisionPoint, so they need a prior
 * UpdateUserMissions call.
 */
namespace TaldaRio.Settings
{
	using TaldaRio.Extensions;
	using TaldaRio.Quests;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class UserMissionsSettingsChangedEvent : BaseSettingsChangedEvent<UserMissionsSettings>
	{
		public UserMissionsSettingsChangedEvent( string name, UserMissionsSettings value ) : base( name, value )
		{
		}
	}

	/// <summary> Represents user's missions settings </summary>
	[Name( "missions" ), Setting( true, "missions" ), CaseBehaviour( CaseBehaviourType.None )]
	public class UserMissionsSettings : SettingsGroup<UserMissionsSettings, UserMissionsSettingsChangedEvent>
	{
		#region Private Fields

		[HashableField( "userMissions", null, "UserMissions" )]
		private List<UserMission> userMissions;

		#endregion Private Fields

		#region Public Properties

		/// <summary> Decision point </summary>
		public static DecisionPoint DecisionPoint { get; private set; }

		/// <summary> Start date of current period </summary>
		public static long CurrentPeriodStartDate { get; private set; }

		/// <summary> Number of canceled missions </summary>
		public static int CanceledMissions { get; private set; }

		/// <summary>
		/// List of user's missions
		/// </summary>
		public static List<UserMission> UserMissions
		{
			get
			{
				UserMissionsSettings inst = Instance;
				if( inst != null )
				{
					// Created on demand so callers get an empty list rather than null once the
					// instance exists.
					if( inst.userMissions == null )
					{
						inst.userMissions = new List<UserMission>();
					}
					return inst.userMissions;
				}
				return null;
			}
			set
			{
				Instance.SetProperty( Instance.GetPropertyName( s => s.userMissions ), ref Instance.userMissions, value );
			}
		}

		/// <summary>
		/// Attached to each stored mission when it is added or updated, so every mission reports
		/// through this shared callback.
		/// </summary>
		public static Action<int> OnMissionUpdated;

		#endregion Public Properties

		#region Public Methods

		private static void AddOrUpdateMission( UserMission newMission )
		{
			// An existing match is updated in place, keeping the stored instance, unless the new
			// status is Collected, in which case the old entry is dropped. A mission not yet
			// present is added whatever its status.
			if( newMission.IsContainedIn( UserMissions ) )
			{
				var oldMission = UserMissions.Find( m => newMission.Equals( m ) );
				switch( newMission.Status )
				{
					case UserMission.MissionStatus.Collected:
						RemoveMission( oldMission );
						break;
					default:
						oldMission.Map( m =>
						{
							m.UpdateUserMission( newMission );
							m.OnMissionUpdated = OnMissionUpdated;
						} );
						break;
				}
			}
			else
			{
				newMission.OnMissionUpdated = OnMissionUpdated;
				UserMissions.Add( newMission );
			}
		}

		public static void RemoveMission( UserMission mission )
		{
			UserMissions.Remove( mission );
		}

		private static void RemoveMissions( List<UserMission> missionList )
		{
			if( missionList != null && missionList.Count > 0 )
			{
				foreach( UserMission item in missionList )
				{
					RemoveMission( item );
				}
			}
		}

		/// <summary>
		/// Example: stored A, B, C at positions 1, 2, 3 and incoming B, D. A and C are marked for
		/// removal; B is updated; D takes A's position 1 and A is removed; C is removed at the end,
		/// leaving D at 1 and B at 2.
		/// </summary>
		public static void UpdateUserMissions( List<UserMission> newMissions, DecisionPoint decisionPoint, long currentPeriodStartDate, int canceledMissions )
		{
			DecisionPoint = decisionPoint;
			CurrentPeriodStartDate = currentPeriodStartDate;
			CanceledMissions = canceledMissions;

			LogUserMissions();

			List<UserMission> toRemoveList = new List<UserMission>();
			foreach( UserMission oldMission in UserMissions )
			{
				if( !oldMission.IsContainedIn( newMissions ) )
				{
					toRemoveList.Add( oldMission );
				}
			}

			foreach( UserMission newMission in newMissions )
			{
				if( !newMission.IsContainedIn( UserMissions ) )
				{
					// Freed slots are reused in order; a freed mission with a negative position is
					// not reused, and the new one goes after the current maximum instead.
					if( toRemoveList.Count > 0 && toRemoveList[ 0 ].Position >= 0 )
					{
						newMission.UpdatePosition( toRemoveList[ 0 ].Position );
						RemoveMission( toRemoveList[ 0 ] );
						toRemoveList.RemoveAt( 0 );
					}
					else
					{
						// Starting at 0 means an empty list, or one with only negative positions,
						// gives position 1.
						int maxPosition = 0;
						UserMissions.ForEach( u => maxPosition = Mathf.Max( maxPosition, u.Position ) );
						newMission.UpdatePosition( maxPosition + 1 );
					}
				}
				AddOrUpdateMission( newMission );
			}

			RemoveMissions( toRemoveList );
			MissionsSettingsUpdated();
			SyncSettings();
			LogUserMissions();
		}

		public static void UpdateUserMission( UserMission mission )
		{
			AddOrUpdateMission( mission );
			MissionsSettingsUpdated();
			SyncSettings();
			LogUserMissions();
		}

		private static void LogUserMissions()
		{
			for( int i = 0; i < UserMissions.Count; i++ )
			{
				PSLog.L( CommonLogCategories.Missions, true ).Invoke( "UserMission-{0} : {1}".Format( i, UserMissions[ i ].ToHash().ToJSONString() ) );
			}
			PSLog.L( CommonLogCategories.Missions, true ).Invoke( "----------------------------------------------------".Format() );
		}

		public static long GetNextPeriodStartDate()
		{
			// CurrentPeriodStartDate is treated as milliseconds. Example: start 1,000,000 with a
			// 60-minute period gives 1,000,000 + 3,600,000 = 4,600,000.
			return ( CurrentPeriodStartDate + ( long )TimeSpan.FromMinutes( DecisionPoint.PeriodBetweenActivationsMins ).TotalMilliseconds );
		}

		public static int GetNumEmptyMissions()
		{
			int numNormalActiveMissions = 0;
			UserMissions.ForEach( m =>
			{
				if( m.Mission.Type == Mission.MissionType.Normal )
				{
					numNormalActiveMissions++;
				}
			} );

			// Example: 3 activations per period, 1 normal mission held, cap 5 gives min(2, 5) = 2;
			// with 4 normal missions held, -1 is clamped to 0.
			return Mathf.Max( 0, Mathf.Min( DecisionPoint.AmountOfActivationsPerPeriod - numNormalActiveMissions, DecisionPoint.MaxActiveNormalMissions ) );
		}

		public static bool CancelationsAvailable()
		{
			// A limit of 0 means no limit. Example: limit 3 allows canceling after 2 cancels but
			// not after 3.
			return DecisionPoint.AmountOfDiscardsPerPeriod == 0 || CanceledMissions < DecisionPoint.AmountOfDiscardsPerPeriod;
		}

		public static int GetNumCancelationsAvailable()
		{
			return DecisionPoint.AmountOfDiscardsPerPeriod - CanceledMissions;
		}

		public static void MissionsSettingsUpdated()
		{
			Instance.NotifyMissionChanged();
		}

		/// <summary> Sync notifications changes, it will trigger OnMissionsChanged </summary>
		private void NotifyMissionChanged()
		{
			if( ShouldNotifyChange() )
			{
				var s = System.Linq.Expressions.Expression.Parameter( typeof( UserMissionsSettings ), "s" );
				IsDirty = true;
				if( !notifyPending )
				{
					ChangedProperties.Clear();
				}
				// HACK: Create expression manually to avoid separate rebuilding after obfuscation
				ChangedProperties.Add( Instance.GetPropertyName(
						System.Linq.Expressions.Expression.Lambda<Func<UserMissionsSettings, List<UserMission>>>(
							System.Linq.Expressions.Expression.Field( s, typeof( UserMissionsSettings ).GetField( "userMissions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) ),
							s
						)
					)
				);
				NotifyPropertyChanged();
				Instance.Definition.SaveDeviceSettings( false, "missions" );
			}
		}

		public static void SyncSettings()
		{
			Instance.Definition.SyncSettings( SyncSettingsState.SaveOnly, null );
		}

		#endregion Public Methods
	}
}
