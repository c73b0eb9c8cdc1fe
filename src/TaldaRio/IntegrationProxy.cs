using System.Collections.Generic;
using System.Linq;

namespace TaldaRio
{
	/// <summary>
	/// Describes the supported versions of the SDK that wraps the integration (if any).
	/// </summary>
	public class IntegrationVersions : Dictionary<ProjectSettings.SupportedPlatforms, SemVer> 
	{
		/// <summary>
		/// Constructs an empty IntegrationVersions object.
		/// </summary>
		public IntegrationVersions() : base() {}
		
		/// <summary>
		/// Copy constructor. Makes a copy of an existing IntegrationVersions structure.
		/// </summary>
		/// <param name="other"></param>
		public IntegrationVersions(IntegrationVersions other) : base()
		{
			// Entries are added one by one, so the copy has its own table; the SemVer values
			// themselves are shared.
			foreach(KeyValuePair<ProjectSettings.SupportedPlatforms, SemVer> entry in other)
			{
				Add(entry.Key, entry.Value);
			}
		}
	}
	
	/// <summary>
	/// Reflection helper to allow for a simple 'does interface in this class' check
	/// </summary>
	public interface IIntegrationProxy {
		string Name { get; }
		IntegrationVersions SdkVersions { get; }
		/// <summary>
		/// The version of the unity package this proxy was written for.
		/// Equivalent to UnityPackage.version.
		/// Accepted versions are between UnityPackage.version and ProxyVersion.
		/// </summary>
		SemVer UnityPackageVersion { get; }
		/// <summary>
		/// The semver version of this proxy.
		/// </summary>
		SemVer ProxyVersion { get; }
	}
	
	/// <summary>
	/// Base class for wrapping an existing SDK for use in unity apps.
	/// If this class is used for something else, you are doing it wrong.
	/// </summary>
	/// <remarks>
	/// Implements a singleton to ensure there is only one instance of the SDK initialized at any time.
	/// </remarks>
	/// <typeparam name="T"></typeparam>
	public abstract class IntegrationProxy<T> : SingletonDefault<T>, IIntegrationProxy where T : IntegrationProxy<T>
	{
		/// <summary>
		/// All integration proxies log under the shared Integrations category.
		/// </summary>
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Integrations;
		
		/// <summary>
		/// Name of the integration.
		/// </summary>
		public abstract string Name { get; }
		
		/// <summary>
		/// All SDK versions supported in the current unity package.	
		/// </summary>
		public abstract IntegrationVersions SdkVersions { get; }
		
		/// <summary>
		/// The version of the unity package this proxy was written for.
		/// Equivalent to UnityPackage.version.
		/// Accepted versions are between UnityPackage.version and ProxyVersion.
		/// </summary>
		public abstract SemVer UnityPackageVersion { get; }
		
		/// <summary>
		/// The semver version of this proxy.
		/// </summary>
		public abstract SemVer ProxyVersion { get; }
		
		protected IntegrationProxy() : base() {}
		
		/// <summary>
		/// Logs the proxy and per-platform SDK versions; a platform missing from SdkVersions is
		/// logged as "unsupported".
		/// </summary>
		protected override void Initialize() 
		{
			var sb = StringUtils.GetTempStringBuilder();
			// The {0}..{3} placeholders are filled by PSLog.Format below, in the order Name,
			// ProxyVersion, iOS, Android.
			sb.Append("Initializing integration {0}, version {1}\n");
			sb.Append("\tiOS version: {2}\n");
			sb.Append("\tAndroid version: {3}\n");
			
			var iOSVersion = "unsupported";
			var androidVersion = "unsupported";
			
			// The same out variable serves both lookups; each successful lookup overwrites it
			// before use.
			SemVer version;
			if (SdkVersions.TryGetValue(ProjectSettings.SupportedPlatforms.Android, out version))
			{
				androidVersion = version.ToString();
			}
			if (SdkVersions.TryGetValue(ProjectSettings.SupportedPlatforms.Ios, out version))
			{
				iOSVersion = version.ToString();
			}
			
			var output = sb.ToString();
			PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format(output, Name, ProxyVersion, iOSVersion, androidVersion));
		}
	}
}
