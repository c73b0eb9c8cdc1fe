/*
 * Reference-counts pointees by the hash each one reports, so wrappers around pointees with equal
 * hashes share one count in a static dictionary guarded by a lock. Construction raises the count.
 * Disposal, whether explicit or through the finalizer, lowers it once. When the count reaches
 * zero, the pointee's OnDisposed is queued on the main thread. Size queries go straight to the
 * pointee.
 */
using System;
using System.Collections.Generic;

using TaldaRio.Jobs;

using UnityEngine;

namespace TaldaRio
{
    public class SharedPointer<TPointee> : IDisposable, ISizeble where TPointee : ISharedPointee
    {
        /// <summary>
        /// Maps a shared hash to its number of live wrappers; being static in a generic class, one
        /// dictionary exists per TPointee type.
        /// </summary>
        private static readonly Dictionary<int, int> sharedDict = new Dictionary<int, int>();
        private int pointeeHash = 0;
        private bool disposed = false;

        protected SharedPointer(TPointee pointee)
        {
            DebugUtils.Assert(pointee != null, "Can not make a null pointer shareable!");
            this.Pointee = pointee;

            lock(sharedDict)
            {
                this.pointeeHash = this.Pointee.GetSharedHash();
                if(sharedDict.ContainsKey(this.pointeeHash))
                {
                    sharedDict[pointeeHash]++;
                    return;
                }

                sharedDict[pointeeHash] = 1;
            }
        }

        public TPointee Pointee
        {
            get; private set;
        }

        public static SharedPointer<TPointee> MakeShareable(TPointee pointee)
        {
            return new SharedPointer<TPointee>(pointee);
        }

        public long GetSize()
        {
            return this.Pointee.GetSize();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock(sharedDict)
            {
                // The flag is checked inside the lock, so an explicit Dispose racing the finalizer
                // lowers the count only once.
                if(this.disposed)
                {
                    return;
                }

                this.disposed = true;
                try
                {
                    var hash = this.pointeeHash;
                    if(sharedDict.ContainsKey(hash))
                    {
                        sharedDict[hash]--;
                        // For example, with two wrappers on hash 7, the first disposal drops the
                        // count from 2 to 1 and the second drops it to 0, which fires the
                        // callback.
                        if(sharedDict[hash] == 0)
                        {
                            // Deferred to the main thread because this can run from the finalizer
                            // thread.
                            TaskRunner.QueueOnMainThread(() =>
                            {
                                if(this.Pointee != null && this.Pointee.IsValid())
                                {
                                    this.Pointee.OnDisposed();
                                }
                            });
                        }
                    }
                }
                catch(UnityException)
                {

                }
                catch(Exception err)
                {
                    PSLog.F(CommonLogCategories.Core, true, err).Invoke(PSLog.Format("Failed to dispose shared pointer"));
                }
            }
        }

        ~SharedPointer()
        {
            // The finalizer passes false but runs the same decrement, so a wrapper that is never
            // disposed still releases its count.
            this.Dispose(false);
        }
    }
}
