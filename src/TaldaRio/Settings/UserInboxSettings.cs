namespace TaldaRio.Settings
{
	using TaldaRio.Extensions;
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary> Represents user's Inbox settings </summary>
	[Name("inbox"), Setting( false )]
	public class UserInboxSettings : SettingsGroup<UserInboxSettings, UserInboxSettingsChangedEvent>
	{
		#region Private Fields

		[HashableField( "messages", null, "Messages" )]
		private Dictionary<string, InboxMessageItem> messages;

		private static Action onBulkActionFinished;

		/// <summary>
		/// Cached once and shared by every queued message. It dequeues the head and moves on
		/// whether the action succeeded or not.
		/// </summary>
		private static Action<bool> bum;

		#endregion Private Fields

		#region Public Properties

		/// <summary> Message's pool stored in inbox </summary>
		public static Dictionary<string, InboxMessageItem> Messages
		{
			get
			{
				// Null until the settings instance exists.
				return instance != null ? Instance.messages : null;
			}
			set
			{
				Instance.SetProperty( Instance.GetPropertyName( s => s.messages ), ref Instance.messages, value );
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary> Sync inbox changes, it will trigger OnInboxChanged </summary>
		private void NotifyInboxChanged()
		{
			// Marks the group dirty and records the changed field. Names accumulate while a
			// notification is pending; otherwise the list starts fresh.
			if( ShouldNotifyChange() )
			{
				var s = System.Linq.Expressions.Expression.Parameter( typeof( UserInboxSettings ), "s" );
				IsDirty = true;
				if( !notifyPending )
				{
					ChangedProperties.Clear();
				}
				// HACK: Create expression manually to avoid separate rebuilding after obfuscation
				ChangedProperties.Add( Instance.GetPropertyName(
						System.Linq.Expressions.Expression.Lambda<Func<UserInboxSettings, Dictionary<string, InboxMessageItem>>>(
							System.Linq.Expressions.Expression.Field( s, typeof( UserInboxSettings ).GetField( "messages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) ),
							s
						)
					).ToLowerInvariant()
				);
				NotifyPropertyChanged();
				Definition.SyncSettings( SyncSettingsState.SaveOnly, null );
			}
		}

		/// <summary> Add message to inbox, will call OnInboxChanged </summary>
		/// <param name="message"> Inbox object </param>
		public static void AddInboxMessage( InboxMessageItem message )
		{
			if( Messages != null )
			{
				if( StringUtils.IsNotValid( message.Id ) )
				{
					PSLog.E( CommonLogCategories.Core, true ).Invoke( "Can not add inbox messages with invalid Id".Format() );
					return;
				}
				// A duplicate hash key is ignored. The first copy is kept and no change notice is
				// sent.
				if( !Messages.ContainsKey( message.HashKey ) )
				{
					Messages[ message.HashKey ] = message;
					Instance.NotifyInboxChanged();
				}
			}
		}

		/// <summary> Removes particular inbox message </summary>
		/// <param name="message"> Inbox object </param>
		public static void RemoveFromInbox( InboxMessageItem message, bool notify = true )
		{
			// Messages with no valid key are left alone and trigger no notification.
			if( StringUtils.IsValid( message.HashKey ) )
			{
				Messages.Remove( message.HashKey );
				if( notify )
				{
					Instance.NotifyInboxChanged();
				}
			}
		}

		/// <summary>
		/// Runs the call to action of every message matching cb, or of all messages when cb is
		/// null, one at a time. Items are removed without per-item notices, and a single change
		/// notice follows once the queue drains.
		/// </summary>
		public static void BulkCallToAction( Func<InboxMessageItem, bool> cb = null, Action onFinished = null )
		{
			var toProcess = new List<InboxMessageItem>();

			foreach( var item in Messages )
			{
				if( cb == null || cb.SafeApply( item.Value ) )
				{
					toProcess.Add( item.Value );
				}
			}
			// The finish callback is kept even if nothing matched. With no matches and an empty
			// queue, the queue drains at once and onFinished is called straight away.
			if( onFinished != null )
			{
				onBulkActionFinished += onFinished;
			}
			// Checked before enqueuing. If a bulk run is already in progress, new items join its
			// queue and that run's chain handles them, so only one chain is ever started.
			var shouldProcessQueue = processQueue.Count == 0;
			foreach( var item in toProcess )
			{
				processQueue.Enqueue( item );
			}
			if( shouldProcessQueue )
			{
				ProcessQueuedMessages();
			}
		}

		private static Queue<InboxMessageItem> processQueue = new Queue<InboxMessageItem>();

		private static void ProcessQueuedMessages()
		{
			if( !processQueue.IsEmpty() )
			{
				// Peek, not Dequeue. The item stays at the head until its handle reports back,
				// which keeps the queue non-empty so other calls don't start a second chain.
				var message = processQueue.Peek();

				if( bum == null )
				{
					bum = success =>
					{
						processQueue.Dequeue();
						ProcessQueuedMessages();
					};
				}
				// The chain advances only when the handle invokes the callback. Removal happens
				// without notification.
				message.CallToAction( bum, false );
			}
			else
			{
				Instance.NotifyInboxChanged();
				FuncExt.SafeInvoke( onBulkActionFinished );
				// Cleared after invoking so each finish callback fires exactly once.
				onBulkActionFinished = null;
			}
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary> Deserializes data </summary>
		/// <param name="hash"> Data </param>
		public override void Deserailize( Hashtable hash )
		{
			// After loading, this drops messages whose handle could not be recreated, as well as
			// expired ones after informing their handle.
			base.Deserailize( hash );
			if( messages != null )
			{
				// Keys are collected first because removing from a dictionary while enumerating it
				// throws.
				var cleanKeys = new List<string>();
				foreach( var message in messages )
				{
					if( message.Value.Handle == null )
					{
						cleanKeys.Add( message.Key );
					}
					else if( message.Value.IsExpired() )
					{
						cleanKeys.Add( message.Key );
						message.Value.Handle.Expired();
					}
				}
				for( int i = 0; i < cleanKeys.Count; i++ )
				{
					messages.Remove( cleanKeys[ i ] );
				}
			}
			else
			{
				// Guarantees a non-null dictionary when the stored data had none.
				messages = new Dictionary<string, InboxMessageItem>();
			}
		}
		#endregion Protected Methods
	}
}
