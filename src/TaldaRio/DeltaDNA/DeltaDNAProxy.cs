using System;
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;

namespace TaldaRio.DeltaDNA
{
	/// <summary>
	/// Work around to DeltaDNA's obfuscation of ParametersList
	/// </summary>
	public class EventBuilder {
		/// <summary>
		/// Workaround for exposed variables to the unity plugin 
		/// </summary>
		private global::DeltaDNA.EventBuilder eventBuilder;

		public EventBuilder() {
			eventBuilder = new global::DeltaDNA.EventBuilder();
		}

		public EventBuilder AddParam(string paramName, object paramValue) {
			// A nested wrapper is unwrapped so the SDK builder receives its own builder type.
			if (paramValue is EventBuilder) {
				eventBuilder.AddParam (paramName, (paramValue as EventBuilder).eventBuilder);
			}  else {
				// AddParam's return value is kept, so this builder tracks whatever the SDK hands
				// back.
				eventBuilder = eventBuilder.AddParam(paramName, paramValue);
			}
			return this;
		}

		public Dictionary<string, object> GetParameters() {
			return eventBuilder.ToDictionary ();
		}
	}
	/// <summary>
	/// Version values are built lazily on first access and cached in static fields shared by all
	/// instances.
	/// </summary>
	public class DeltaDNAProxy : IntegrationProxy<DeltaDNAProxy>
	{
		private const string name = "DeltaDNA";
		private static IntegrationVersions sdkVersions;	// SDK's supported version per platform (if any).
		private static SemVer unityPackageVersion;	// Unity package at the time of initial creation.
		private static SemVer proxyVersion;	// Proxies internal version.
		
		public DeltaDNAProxy()
			: base() {
		}
		
		/// <summary>
		/// Returns the name of the integration
		/// </summary>
		public override string Name {
			get {
				return name;
			}
		}
		
		public override IntegrationVersions SdkVersions {
			get {
				if (sdkVersions == null) {
					sdkVersions = new IntegrationVersions();
					sdkVersions.Add (ProjectSettings.SupportedPlatforms.Android, new SemVer(3, 4, 0));
					// iOS is listed with an unknown version, so Initialize logs it rather than
					// "unsupported".
					sdkVersions.Add (ProjectSettings.SupportedPlatforms.Ios, SemVer.Unknown);
				}
				
				return sdkVersions;
			}
		}
		
		public override SemVer UnityPackageVersion {
			get {
				if (unityPackageVersion == null) {
					unityPackageVersion = new SemVer(3, 6, 0);
				}
				
				return unityPackageVersion;
			}
		}
		
		public override SemVer ProxyVersion {
			get {
				if (proxyVersion == null) {
					proxyVersion = new SemVer(1, 0, 0);
				}
				
				return proxyVersion;
			}
		}
		
		#region Public API
		public bool DebugMode { 
			// These members forward to the DDNA singleton, so values set before StartSdk go
			// straight into its settings.
			get { return Singleton<DDNA>.Instance.Settings.DebugMode; }
			set { Singleton<DDNA>.Instance.Settings.DebugMode = value; }
		}
		
		public string ClientVersion {
			get { return Singleton<DDNA>.Instance.ClientVersion; }
			set { Singleton<DDNA>.Instance.ClientVersion = value; }
		}
		
		public bool OnFirstRunSendNewPlayerEvent {
			get { return Singleton<DDNA>.Instance.Settings.OnFirstRunSendNewPlayerEvent; }
			set { Singleton<DDNA>.Instance.Settings.OnFirstRunSendNewPlayerEvent = value; }
		}
		
		public bool OnInitSendGameStartedEvent {
			get { return Singleton<DDNA>.Instance.Settings.OnInitSendGameStartedEvent; }
			set { Singleton<DDNA>.Instance.Settings.OnInitSendGameStartedEvent = value; }
		}
		
		public bool OnInitSendClientDeviceEvent {
			get { return Singleton<DDNA>.Instance.Settings.OnInitSendClientDeviceEvent; }
			set { Singleton<DDNA>.Instance.Settings.OnInitSendClientDeviceEvent = value; }
		}

		/**
		 * Returns the two-character country code for ClientDevice events.
		 * 
		 * This is for reference in code - it won't override the data that
		 * is sent for the clientInfo spec by OnInitSendClientDeviceEvent.
		 */
		public string CountryCode {
			get { return ClientInfo.CountryCode; }
		}

		public ProjectSettings.SupportedPlatforms Platform {
			get {
				// Matching is by substring on ClientInfo.Platform; anything holding neither "IOS"
				// nor "ANDROID" is Unsupported.
				if(ClientInfo.Platform.Contains("IOS")) {
					return ProjectSettings.SupportedPlatforms.Ios;
				} else if(ClientInfo.Platform.Contains("ANDROID")) {
					return ProjectSettings.SupportedPlatforms.Android;
				} else {
					return ProjectSettings.SupportedPlatforms.Unsupported;
				}
			}
		}
		
		/**
		 * If registered, returns the push notification registration token.
		 */
		public string PushNotificationToken {
			get { return Singleton<DDNA>.Instance.PushNotificationToken; }
		}

		/**
		 * Returns the registration id if registered (Android only).
		 * 
		 * If null then GCM hasn't finished registering and will announce
		 * completion via a Message.GCMEventReceiver.EVENT_REGISTER_COMPLETE
		 * broadcast event.
		 */
		public string AndroidRegistrationID
		{
			get { return Singleton<DDNA>.Instance.AndroidRegistrationID; }
		}
		
		/**
		 * Locale code as RFC 1766/ISO 639-1. For example en-GB.
		 */
		public string Locale {
			get { return ClientInfo.Locale; }
		}
		
		/**
		 * The device name. For example "Joe's iPhone"
		 */
		public string DeviceName {
			get { return ClientInfo.DeviceName; }
		}
		
		/**
		 * Class of device returned as: "Handheld", "Tablet", "Console",
		 * "Desktop". Note that some device with large screens returned as
		 * Tablet but will on return as Handheld.
		 * 
		 * Default device type is assigned based on OS if this is not set.
		 */
		public string DeviceType {
			get { return ClientInfo.DeviceType; }
		}
		
		/**
		 * The device make and model.
		 */
		public string DeviceModel {
			get { return ClientInfo.DeviceModel; }
		}
		
		/**
		 * Operating system: "Android", "iPhone OS", "WP", "Mac OSX" etc.
		 * In some cases this must be specified by the game. For Example the
		 * ClientInfo.PLATFORM method defaults to ONLINE on all platforms, we
		 * suggest that in this setting you populate with the true platform.
		 * 
		 * OperatingSystem can be unspecified or 'Other'. When 'other' is used
		 * please specify it will be sent with your data
		 * 
		 * Default device type is assigned based on OS if this is not set.
		 * For example:
		 * OperatingSystem.MAC_OS -> "Mac OS X". We accept these strings from
		 * the user also, so if you specify "Mac OSX" that will work also.
		 */
		public string OperatingSystem {
			get { return ClientInfo.OperatingSystem; }
		}
		
		/**
		 * Operating system version: "MacOSX 10.2/Android8" etc.
		 */
		public string OperatingSystemVersion {
			get { return ClientInfo.OperatingSystemVersion; }
		}
		
		/**
		 * Device manufacturer. For example "Apple".
		 */
		public string Manufacturer {
			get { return ClientInfo.Manufacturer; }
		}
		
		/**
		 * Offset from UTC in HH:MM format. For example "+00:00" and "-13:30".
		 * Sent automatically as client.timezone_offset.
		 */
		public string TimezoneOffset {
			get { return ClientInfo.TimezoneOffset; }
		}
		
		/**
		 * Two-character language code as ISO 639-1. For example en and es.
		 */
		public string LanguageCode {
			get { return ClientInfo.LanguageCode; }
		}
		
		/// <summary>
		/// Must start the SDK before calling RecordEvent or any other methods.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="collectUrl"></param>
		/// <param name="engageUrl"></param>
		/// <param name="id"></param>
		public void StartSdk(string key, string collectUrl, string engageUrl, string id)
		{
			// Must run before RecordEvent or the other SDK calls.
			Singleton<DDNA>.Instance.StartSDK(key, collectUrl, engageUrl, id);
		}
		
		/// <summary>
		/// Stop any pending actions
		/// </summary>
		public void StopSdk()
		{
			Singleton<DDNA>.Instance.StopSDK();
		}
		
		/// <summary>
		/// Record event with dictionary parameters
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="eventParameters">
		/// If you need to log multi-value parameters use the GenerateMulti or 
		/// EventBuilder class to create the event instead. 
		/// </param>
		public void RecordEvent(string eventName, Dictionary<string, object> eventParameters)
		{
			global::DeltaDNA.Singleton<DDNA>.Instance.RecordEvent(eventName, eventParameters);
		}
		
		/// <summary>
		/// Record event with EventBuilder data
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="builder"></param>
		public void RecordEvent(string eventName, EventBuilder builder)
		{
			// The builder is flattened to a dictionary and sent through the dictionary overload.
			var parameters = builder.GetParameters();
			RecordEvent(eventName, parameters);
		}
		#endregion	// Public API
	}
}
