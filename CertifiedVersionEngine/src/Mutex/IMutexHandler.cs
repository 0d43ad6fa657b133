/*
 * Checks for the triggering app's mutex and creates and releases mutexes; CreateMutex may return
 * null.
 */
namespace CertifiedVersionEngine.Mutex
{
    public interface IMutexHandler
    {
        bool TriggeringAppRunning(string mutexId);
        System.Threading.Mutex? CreateMutex(string mutexId);
        void ReleaseMutex(System.Threading.Mutex mutex);
    }
}
