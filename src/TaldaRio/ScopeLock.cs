/*
 * Takes a process-wide lock on an integer key for the length of a using block, sharing one static
 * HashLock across all instances.
 */
namespace TaldaRio
{
    using System;
    using TaldaRio.Extensions;
    using System.Threading;

    public class ScopeLock : IDisposable
    {
        private static HashLock locks = new HashLock();
        private int lockHash;

        public bool OwnsLock { get; private set; }

        public ScopeLock(int hash)
        {
            InitLock(hash);
        }

        public ScopeLock(Func<int> hashFunc)
        {
            InitLock(hashFunc());
        }

        private void InitLock(int hash)
        {
            this.lockHash = hash;
            // True only for the first holder of this hash; a second ScopeLock on the same hash
            // gets false and will not release it on Dispose.
            this.OwnsLock = locks.Lock(hash);
        }

        #region IDisposable Support
        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);            
        }

        ~ScopeLock()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose of an owning instance unlocks; the finalizer passes false,
            // so the key stays held in that path.
            if (disposing && OwnsLock && locks != null)
            {
                locks.Unlock(this.lockHash);
            }
        }
        #endregion IDisposable Support

    }
}
