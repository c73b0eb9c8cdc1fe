/*
 * Declares the native login bridge with asynchronous, callback-based initialisation and login.
 */
using System;

namespace TaldaRio.AccountKit
{
    public interface NativeBridge
    {
        void Init(Action<bool> callback);

        void Login(LoginType loginType, string initialValue, LoginCallback callback);
    }
}
