using System;

namespace TaldaRio.AccountKit
{
    public static class NativeBridgeUtil
    {
        /// <summary>
        /// The AccountKit bridge of this platform: it hands init and login to the Account Kit SDK.
        /// </summary>
        public static NativeBridge Create()
        {
            return new SdkBridge();
        }

        private class SdkBridge : NativeBridge
        {
            public void Init(Action<bool> callback)
            {
                FacebookAccountKit.AccountKitSdk.Init(callback);
            }

            public void Login(LoginType loginType, string initialValue, LoginCallback callback)
            {
                FacebookAccountKit.AccountKitSdk.Login(loginType == LoginType.Phone, initialValue, callback.onLogin, callback.onLoginError, callback.onLoginCancelled);
            }
        }
    }
}
