using System;

namespace TaldaRio.AccountKit
{
    public static class NativeBridgeUtil
    {
        /// <summary>
        /// The AccountKit bridge of this platform. There is no native AccountKit SDK here, so the
        /// bridge reports that it could not initialise and logins fail.
        /// </summary>
        public static NativeBridge Create()
        {
            return new UnavailableBridge();
        }

        private class UnavailableBridge : NativeBridge
        {
            public void Init(Action<bool> callback)
            {
                callback(false);
            }

            public void Login(LoginType loginType, string initialValue, LoginCallback callback)
            {
                callback.onLoginError("AccountKit is not available on this platform");
            }
        }
    }
}
