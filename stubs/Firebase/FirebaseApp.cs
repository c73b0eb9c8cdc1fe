// Stand-in for the Firebase Unity SDK's app core (Firebase.FirebaseApp, DependencyStatus, FirebaseException): its dependencies are always there.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavailableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public class FirebaseApp
    {
        public static DependencyStatus CheckDependencies() { return DependencyStatus.Available; }
        public static Task<DependencyStatus> FixDependenciesAsync() { return Task.FromResult(CheckDependencies()); }
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; private set; }
    }
}
