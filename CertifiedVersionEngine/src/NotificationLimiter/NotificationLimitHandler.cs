/*
 * Decides whether a non-compliance notification for a procedure should be suppressed, using the
 * per-procedure, per-policy-type mute time, last-notification time and count that the repository
 * keeps. RemindMeLater records the mute, and IsMuted later compares that time against the
 * configured mute period.
 */
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.Store;
using System;

namespace CertifiedVersionEngine.NotificationLimiter
{
    public class NotificationLimitHandler : INotificationLimitHandler
    {
        private readonly IRuleNotificationRepository _ruleInstanceRepository;
        private readonly NotificationConfig _notificationConfig;

        public NotificationLimitHandler(IRuleNotificationRepository ruleNotificationRepository, NotificationConfig notificationConfig)
        {
            _ruleInstanceRepository = ruleNotificationRepository;
            _notificationConfig = notificationConfig;
        }

        /// <summary>
        /// A procedure with an empty Uuid is never limited and its count is left untouched. Each
        /// call that is neither muted nor inside the interval counts as a shown notification before
        /// the cap is checked.
        /// </summary>
        public bool HasNotificationLimit(PolicyProcedure procedure, PolicyType policyType)
        {
            var hasNotificationLimit = false;
            if (procedure.Uuid != Guid.Empty)
            {
                string id = procedure.Uuid.ToString();

                if (IsMuted(id, policyType) || IsWithinNotificationInterval(procedure, policyType))
                {
                    hasNotificationLimit = true;
                }
                else
                {
                    _ruleInstanceRepository.IncrementNotificationCount(procedure, policyType);

                    // NagCount 0 means no cap. With NagCount 3, the count after incrementing is 4
                    // on the fourth shown call, 4 > 3, so that call and later ones are limited.
                    hasNotificationLimit = procedure.Notification.NagCount != 0 && _ruleInstanceRepository.GetNotificationCount(id, policyType) > procedure.Notification.NagCount;
                }
            }

            return hasNotificationLimit;
        }

        private bool IsMuted(string uuid, PolicyType policyType)
        {
            return _ruleInstanceRepository.GetMutedTimestamp(uuid, policyType).AddSeconds(_notificationConfig.NotificationMuteTimeInSeconds) > DateTime.Now;
        }

        /// <summary>
        /// Example: with the last notification at 10:00 and an interval of 3600, any call before
        /// 11:00 is limited.
        /// </summary>
        private bool IsWithinNotificationInterval(PolicyProcedure procedure, PolicyType policyType)
        {
            return _ruleInstanceRepository.GetLastNotificationTimeStamp(procedure.Uuid.ToString(), policyType).AddSeconds(procedure.Notification.NotificationIntervalInSeconds) > DateTime.Now;
        }

        public void RemindMeLater(string uuid, PolicyType policyType)
        {
            _ruleInstanceRepository.MuteNotifications(uuid, policyType);
        }
    }

}
