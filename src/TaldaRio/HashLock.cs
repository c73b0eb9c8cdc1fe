/*
 * Tracks integer keys as held locks in a set: locking succeeds only if the key is not already
 * held, and unlocking reports whether it was held. The Func overloads evaluate the function once
 * and delegate to the int versions.
 */
namespace TaldaRio
{
    using System.Collections.Generic;
    using System;

    public class HashLock
    {
        private HashSet<int> lockState = new HashSet<int>();

        public bool Lock(Func<int> hashFunc)
        {
            return Lock(hashFunc());
        }

        public bool Lock(int hash)
        {
            return lockState.Add(hash);
        }

        public bool Unlock(Func<int> hashFunc)
        {
            return Unlock(hashFunc());
        }

        public bool Unlock(int hash)
        {
            return lockState.Remove(hash);
        }

        public bool IsLocked(Func<int> hashFunc)
        {
            return IsLocked(hashFunc());
        }

        public bool IsLocked(int hash)
        {
            return lockState.Contains(hash);
        }
    }
}
