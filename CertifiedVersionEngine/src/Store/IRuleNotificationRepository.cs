/*
 * Stores notification state keyed by procedure uuid and policy type: an incremented count, mute
 * and delete operations, and the timestamps of the last notification and of muting, as read back
 * by the notification limiter.
 */
using System;
using CertifiedVersionEngine.DataModel;

namespace CertifiedVersionEngine.Store
{
    public interface IRuleNotificationRepository
    {
        void IncrementNotificationCount(PolicyProcedure procedure, PolicyType policyType);
        int GetNotificationCount(string uuid, PolicyType policyType);
        void MuteNotifications(string uuid, PolicyType policyType);
        void DeleteNotifications(string uuid, PolicyType policyType);
        DateTime GetLastNotificationTimeStamp(string uuid, PolicyType policyType);
        DateTime GetMutedTimestamp(string uuid, PolicyType policyType);
    }
}
