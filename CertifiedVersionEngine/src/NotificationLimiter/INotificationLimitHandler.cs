/*
 * Decides whether a procedure's notification is held back and records remind-me-later per uuid and
 * policy type.
 */
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.Store;

namespace CertifiedVersionEngine.NotificationLimiter
{
    public interface INotificationLimitHandler
    {
        bool HasNotificationLimit(PolicyProcedure procedure, PolicyType policyType);
        void RemindMeLater(string uuid, PolicyType policyType);
    }
}
