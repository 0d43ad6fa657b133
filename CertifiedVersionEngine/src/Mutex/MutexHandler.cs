/*
 * Checks for and claims named system mutexes with a 100 ms wait, so one process can tell whether
 * another currently holds the same name.
 */
using Serilog;
using System;
using System.Threading;

namespace CertifiedVersionEngine.Mutex
{
    public class MutexHandler : IMutexHandler
    {
        /// <summary>
        /// Returns true only if the mutex stays held elsewhere for the whole wait; if acquired, it
        /// is released at once.
        /// </summary>
        public bool TriggeringAppRunning(string mutexId)
        {
            using System.Threading.Mutex mutex = new(false, mutexId);
            try
            {
                if (!mutex.WaitOne(100))
                {
                    return true;
                }

                Log.Debug("Mutex '" + mutexId + "' has been released.");
                mutex.ReleaseMutex();
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex still gives ownership to this thread, so it is released and
                // reported as not held.
                mutex.ReleaseMutex();
                return false;
            }

            return false;
        }

        /// <summary>
        /// The caller owns the returned mutex and must later pass it to ReleaseMutex on the same
        /// thread; on timeout, null is returned.
        /// </summary>
        public System.Threading.Mutex? CreateMutex(string mutexId)
        {
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, mutexId);
            if (!mutex.WaitOne(100))
            {
                mutex.Dispose();
                return null;
            }

            return mutex;
        }

        public void ReleaseMutex(System.Threading.Mutex mutex)
        {
            try
            {
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                Log.Debug("Mutex not locked.");
            }
        }
    }
}
