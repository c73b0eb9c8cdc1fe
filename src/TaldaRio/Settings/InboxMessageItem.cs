/*
 * Holds one inbox message: its id, text keys, icon, gift data and a handle object that decides
 * expiry and what acting on the message does. Display text is resolved lazily through Locales,
 * falling back to the raw text or to placeholders, and kept once a valid value exists.
 * Serialization goes through the Hashable base; ToHash records the handle's runtime type name and
 * FromHash rebuilds the handle from it by reflection. CallToAction and Remove hand the message
 * back to UserInboxSettings, which stores messages under HashKey.
 */
namespace TaldaRio.Settings
{
	using TaldaRio.Extensions;
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary> Represents single message in user Inbox </summary>
	public class InboxMessageItem : Hashable
	{
		#region Constants

		/// <summary>
		/// Locale keys for the default caption, picked by whether the handle carries a gift.
		/// </summary>
		public const string CAPTION_COLLECT = "inbox.collect";
		public const string CAPTION_VIEW = "inbox.view";
		#endregion Constants

		#region Public Fields

		public IInboxMessageHandle Handle;

		#endregion Public Fields

		#region Private Fields

		private string hashKey;
		/// <summary>
		/// Filled only by ToHash from the handle's full type name and read back by FromHash to
		/// recreate the handle.
		/// </summary>
		[HashableField( "handleClass", null, "HandleClass" )]
		private string handleClass;
		#endregion Private Fields

		#region Public Properties

		[HashableField( "id", null, "Id" )]
		public string Id;
		public string Title, Body, Icon, Caption;

		private string localeTitle, localeBody, localeCaption, localeIcon;

		/// <summary> Gift associated with message </summary>
		[RejectNullorEmpty, HashableField( "data", null, "Data" )]
		public Dictionary<string, string> Data;

		/// <summary> Message unique hash </summary>
		public string HashKey
		{
			get
			{
				// Computed once and cached, so later changes to Id or the handle do not change the
				// key; Handle must be set on first read. Example: Id "A7" with a handle type
				// rendering as "Gift" gives "a7-gift".
				if( hashKey == null )
				{
					hashKey = "{0}-{1}".Fmt( Id, Handle.Type ).ToLowerInvariant();
				}
				return hashKey;
			}
		}

		public string LocaleTitle
		{
			get
			{
				if( !StringUtils.IsValid( localeTitle ) )
				{
					// A Title that is not a locale key is shown as it stands; a missing Title
					// yields a placeholder, which is then kept like any valid result.
					if( StringUtils.IsValid( Title ) )
					{
						if( !Locales.Instance.TryGet( Title, out localeTitle ) )
						{
							localeTitle = Title;
						}
					}
					else
					{
						localeTitle = "MISSING TITLE";
					}
				}
				return localeTitle;
			}
		}

		public string LocaleBody
		{
			get
			{
				if( !StringUtils.IsValid( localeBody ) )
				{
					if( StringUtils.IsValid( Body ) )
					{
						if( !Locales.Instance.TryGet( Body, out localeBody ) )
						{
							localeBody = Body;
						}
					}
					else
					{
						localeBody = "MISSING BODY";
					}
				}
				return localeBody;
			}
		}

		public string LocaleCaption
		{
			get
			{
				if( !StringUtils.IsValid( localeCaption ) )
				{
					if( StringUtils.IsValid( Caption ) )
					{
						if( !Locales.Instance.TryGet( Caption, out localeCaption ) )
						{
							localeCaption = Caption;
						}
					}
					else
					{
						// With no Caption the default depends on the handle: gift messages get the
						// collect text, others the view text.
						localeCaption = Handle.HasGift ? Locales.Instance.Get( CAPTION_COLLECT ) : Locales.Instance.Get( CAPTION_VIEW );
					}
				}
				return localeCaption;
			}
		}

		public string LocaleIcon
		{
			get
			{
				// Not cached: recomputed on every read, so a later Icon or handle change takes
				// effect.
				if( StringUtils.IsValid( Icon ) )
				{
					localeIcon = Icon;
				}
				else
				{
					localeIcon = Handle.HasGift ? "gift" : "push_default";
				}
				return localeIcon;
			}
		}

		#endregion Public Properties

		#region Public Methods

		public override Hashtable ToHash( bool dataOnly = false, bool withDefaults = false )
		{
			// Handle must be non-null here; its runtime type name is what lets FromHash rebuild
			// the same handle class.
			handleClass = Handle.GetType().FullName;
			return base.ToHash( dataOnly, withDefaults );
		}

		public override void FromHash( Hashtable hash, bool dataOnly = false )
		{
			base.FromHash( hash, dataOnly );
			try
			{
				if( StringUtils.IsValid( handleClass ) )
				{
					// The handle class needs a constructor taking this item. An unknown type name
					// makes Type.GetType return null and CreateInstance throw, which the catch
					// below logs, leaving Handle as it was.
					Handle = Activator.CreateInstance( Type.GetType( handleClass ), this ) as IInboxMessageHandle;
				}
			}
			catch( Exception e )
			{
				PSLog.F( CommonLogCategories.Core, true, e ).Invoke( "Failed to load inbox item due to invalid handler".Format() );
			}
		}

		public bool IsExpired()
		{
			// A message without a handle never counts as expired.
			return Handle != null && Handle.IsExpired;
		}

		/// <summary> Call to execute given message handle, in most cases you may want to show popup </summary>
		public void CallToAction( Action<bool> onFinished = null, bool notify = true )
		{
			// The message leaves the inbox only when the handle reports true; onFinished goes to
			// the handle, which decides when to call it.
			if( Handle != null && Handle.CallToAction( onFinished ) )
			{
				Remove( notify );
			}
		}

		/// <summary> Removes itself from inbox </summary>
		public void Remove( bool notify = true )
		{
			UserInboxSettings.RemoveFromInbox( this, notify );
		}

		#endregion Public Methods
	}
}
