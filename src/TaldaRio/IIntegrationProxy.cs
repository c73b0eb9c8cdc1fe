/*
 * Describes an integration by its name, SDK versions, Unity package version and proxy version.
 */
namespace TaldaRio {

    public interface IIntegrationProxy {
        string Name { get; }
        IntegrationVersions SdkVersions { get; }
        SemVer UnityPackageVersion { get; }
        SemVer ProxyVersion { get; }
    }
}
