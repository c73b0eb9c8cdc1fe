/*
 * Declares the contracts a permission manager works through: checking, requesting and rationale
 * queries on a platform behaviour, plus a factory for two-button dialogs. The request reports its
 * outcome through one of two string callbacks rather than a return value.
 */
using System;

namespace Plugins.HG.PermissionManager
{
    /// <summary>
    /// Internal, so only this assembly can use these fade phases.
    /// </summary>
    internal enum FadeState
    {
        FadingIn,
        FadingOut,
        Idle
    }

    public interface IPermissionManagerBehaviour
    {
        bool IsPermissionGranted(string permissionName);

        void RequestPermission(string permissionName, Action<string> OnPermissionGranted, Action<string> OnPermissionDenied);

        bool ShouldShowRequestPermissionRationale(string permissionName);

        bool IsPlatformSupported();
    }

    public interface IPermissionsDialog
    {
        bool IsChecked();
    }

    public interface IPermissionsDialogFactory
    {
        /// <summary>
        /// Each button callback receives the dialog itself, so a handler can read IsChecked at the
        /// moment of the press.
        /// </summary>
        void CreateTwoButton(string message, Action<IPermissionsDialog> onLeftPressed, Action<IPermissionsDialog> onRightPressed, bool checkboxVisible, bool isCheckedonToggled);
    }
}
