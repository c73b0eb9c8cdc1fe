using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Jobs;

namespace TaldaRio.Settings
{
	/// <summary>
	/// Base settings group. Acts as a persistent container for hashable members of which mutation of any member
	/// triggers a save to device and dispatch changed event.
	/// </summary>
	public abstract class SettingsGroup<TSettingsGroup, TEvent> : Hashable, ISettingsGroup where TSettingsGroup : ISettingsGroup where TEvent : BaseSettingsChangedEvent<TSettingsGroup>
	{
		private bool isDirty;
		/// <summary>
		/// These statics are separate for each closed generic type, so each group type keeps its
		/// own single instance.
		/// </summary>
		private static TSettingsGroup cachedInstance;
		protected static ISettingsGroup instance;
		public HashSet<string> ChangedProperties = new HashSet<string>();
		protected bool notifyPending;
		
		private readonly Dictionary<MemberExpression, string> propertyNames =
			new Dictionary<MemberExpression, string>();

		/// <summary>
		/// Gets or sets a value indicating whether the settings should save to device
		/// </summary>
		/// <value><c>true</c> if is dirty; otherwise, <c>false</c>.</value>
		public bool IsDirty
		{
			get
			{
				return isDirty;
			}
			set
			{
				isDirty = value;
			}
		}
		
		/// <summary>
		/// A convenience property to access to settings instance from an abstract context
		/// without the cast
		/// </summary>
		/// <value>The instance.</value>
		public static TSettingsGroup Instance
		{
			get
			{
				// The cast instance is cached, and the cache is refreshed when a newer group of
				// the same type has been initialized since.
				if(cachedInstance == null || !ReferenceEquals(cachedInstance, instance))
				{
					cachedInstance = (TSettingsGroup)instance;
				}
				return cachedInstance;
			}
		}

		/// <summary>
		/// Gets the definition which owns and contains this settings group
		/// </summary>
		/// <value>The definition.</value>
		public ISettingsDefinition Definition { get; private set; }

		/// <summary>
		/// Gets the information defining how this settings group interacts with server and device environments
		/// to determine priority and behaviour of serialization, saving, and syncing.
		/// </summary>
		/// <value>The information.</value>
		public SettingAttribute Info { get; private set; }

		/// <summary>
		/// Should changes made to settings values trigger a change notification. If global events should be fired
		/// this should return ``true``. Defaults to ``true``.
		/// </summary>
		/// <returns><c>true</c>, if notify change was shoulded, <c>false</c> otherwise.</returns>
		protected virtual bool ShouldNotifyChange()
		{
			return true;
		}
		
		/// <summary>
		/// Initialize the specified definition. This method is called on construction of
		/// a definition for all registered groups, and must be called for all settings
		/// externally constructed which will be used.
		/// </summary>
		/// <param name="definition">Definition.</param>
		public ISettingsGroup Initialize(ISettingsDefinition definition)
		{
			Info = Utils.GetAttribute<SettingAttribute>(this.GetType());
			// The most recently initialized group of this type becomes the static instance.
			instance = this;
			Definition = definition;
			return this;
		}
		
		/// <summary>
		/// Serializes this instance to ``Hashtable`` of its persistent members.
		/// </summary>
		/// <returns>The serialize.</returns>
		/// <param name="withDefaults">If set to ``true`` serialize default values. Only relevant to bucket groups which
		/// need default values serialized first so their metadata can be serialized first (because of bucket registration side-effects).</param>
		public virtual Hashtable Serialize(bool withDefaults = false)
		{
			return ToHash(true, withDefaults);
		}
		
		/// <summary>
		/// Deserailize the specified hash by passing it to ``FromHash`` passing true to the ``dataOnly`` parameter.
		/// </summary>
		/// <param name="hash">Hash.</param>
		public virtual void Deserailize(Hashtable hash)
		{
			FromHash(hash ?? new Hashtable(), true);
		}

		/// <summary>
		/// Wipes current data replaces it with persistent members default values (must be explicitly set in ``HashableFieldAttribute``)
		/// and notifies listeners of all fields as changed
		/// </summary>
		public void SetToDefault()
		{
			ResetDefaults();
			var fields = GetFields();
			foreach(var field in fields)
			{
				// Every persistent field is marked as changed, so listeners treat a reset as a
				// change to all values.
				ChangedProperties.Add(field.First.Name);
			}
			// Any pending state is cleared so that a fresh notification is always queued.
			notifyPending = false;
			NotifyPropertyChanged();
		}

		/// <summary>
		/// Loads data from the devices native memory space, keyed by the definition's section name and
		/// the group name.
		/// </summary>
		public void LoadFromPrefs()
		{
			// The storage key is "Section.GroupName". For example, section "game" and group
			// "theme" give "game.theme".
			var hash = Prefs.Get(string.Format("{0}.{1}", Definition.SectionName, Name), new Hashtable(), false, false);
			Deserailize(hash ?? new Hashtable());
		}
		/// <summary>
		/// Saves to the persistent device memory location defined by ``Prefs``.
		/// </summary>
		public void SaveToPrefs()
		{
			Prefs.Set(string.Format("{0}.{1}", Definition.SectionName, Name), Serialize(false), false);
		}

		[System.Runtime.CompilerServices.OverloadResolutionPriority(-1)]
		public string GetPropertyName<TProperty>(Expression<Func<TSettingsGroup, TProperty>> property) => GetPropertyName<TSettingsGroup, TProperty>(property);

		/// <summary>
		/// Gets the name of the property based on the information defined by a field's ``HashableField``
		/// </summary>
		/// <returns>The property name.</returns>
		/// <param name="property">Property.</param>
		/// <typeparam name="TModel">The 1st type parameter.</typeparam>
		/// <typeparam name="TProperty">The 2nd type parameter.</typeparam>
		public string GetPropertyName<TModel, TProperty>(Expression<Func<TModel, TProperty>> property)
		{
			var lambda = (LambdaExpression)property;
			// Only a direct member access such as s => s.field is accepted; any other lambda body
			// makes this cast throw.
			var memberExpression = (MemberExpression)lambda.Body;
			if (this.propertyNames.ContainsKey(memberExpression))
			{
				return this.propertyNames[memberExpression];
			}

			// Throws if the member has no HashableField attribute. The name comes from the
			// attribute, not from the member.
			propertyNames[memberExpression] = Utils.GetAttribute<HashableFieldAttribute>(memberExpression.Member).Name;
			return propertyNames[memberExpression];
		}

		/// <summary>
		/// Sets the value of a persistent field, flags the group dirty and notifies listeners when the value changed.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="field">Field.</param>
		/// <param name="value">Value.</param>
		/// <param name="force">If set to ``true`` force the sending of an update notification.</param>
		/// <typeparam name="TProperty">The 1st type parameter.</typeparam>
		public void SetProperty<TProperty>(string propertyName, ref TProperty field, TProperty value, bool force = false)
		{
			// The new value is stored only when it differs or force is set. A null field that
			// receives null is left alone.
			if ((field == null && value != null) ||
				(field != null && !field.Equals(value)) || force)
			{
				if(ShouldNotifyChange())
				{
					IsDirty = true;
					// Changes made while a notification is still queued add to the same set, so
					// one event reports all of them.
					if(!notifyPending)
					{
						ChangedProperties.Clear();
					}
					ChangedProperties.Add(propertyName.ToLowerInvariant());
					field = value;
					NotifyPropertyChanged();
				}
				else
				{
					// When notifications are off, the value changes but the group is not marked
					// dirty and so is not saved.
					field = value;
				}
			}
		}

		/// <summary>
		/// Notifies listeners that a property has been changed. This method runs on the main thread to guarantee
		/// correct ordering of events when large numbers of properties are changed at once.
		/// </summary>
		public virtual void NotifyPropertyChanged()
		{
			if(!notifyPending)
			{
				// At most one main-thread notification is queued at a time; any further changes
				// ride along with the queued one.
				notifyPending = true;
				TaskRunner.QueueOnMainThread(() => {
					// The bucket metadata is notified before the events fire, so listeners see the
					// bucket already up to date.
					Definition.NotifySettingsSaved(this);
					notifyPending = false;
					if(typeof(TEvent) != typeof(NoopChangedEvent<TSettingsGroup>))
					{
						GlobalEventManager.TriggerEvent(new GlobalSettingsChangedEvent(Name, this));
						// This check keeps the global event from being sent twice when TEvent is
						// the global event type itself.
						if (typeof(TEvent) != typeof(GlobalSettingsChangedEvent))
						{
							GlobalEventManager.TriggerEvent((IEvent)Activator.CreateInstance(typeof(TEvent), Name, this));
						}
					}
				});
			}
		}
 	}
}
