/*
 * Persists per-rule notification state for the current product and version, both taken from
 * InitializeData, via the EF context. Each public method looks up a single row by rule UUID and
 * policy type. Writes save immediately. Reads of a missing row return 0 or default(DateTime)
 * rather than throwing. The BeforeExit nag type keeps a count per engine run by resetting it when
 * the engine's mutex id changes.
 */
using System;
using System.Globalization;
using System.Linq;
using CertifiedVersionEngine.Configuration;
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.Models;
using Microsoft.EntityFrameworkCore;

namespace CertifiedVersionEngine.Store
{
    public class RuleNotificationRepository : IRuleNotificationRepository
    {
        private readonly CveDataStoreContext _dataContext;
        private readonly InitializeData _initData;
        private readonly RuntimeConfiguration _runtimeConfiguration;

        public RuleNotificationRepository(CveDataStoreContext dataContext,
                                          InitializeData initData,
                                          RuntimeConfiguration runtimeConfiguration)
        {
            _dataContext = dataContext;
            _initData = initData;
            _runtimeConfiguration = runtimeConfiguration;
        }

        /// <summary>
        /// Creates the row if needed, increments the count, stamps the time and saves. For
        /// BeforeExit, a row last touched by a different engine instance starts again at zero. For
        /// example, count 3 under mutex A, now running under B, becomes 0 and then 1.
        /// </summary>
        public void IncrementNotificationCount(PolicyProcedure procedure, PolicyType policyType)
        {
            var uuid = procedure.Uuid.ToString();
            var existingEntity = GetRecord(uuid, policyType);

            if (existingEntity == null)
            {
                existingEntity = CreateRecord(uuid, policyType);
                // The new row is tracked here and persisted by the SaveChanges below. Its mutex id
                // already equals the current one, so the reset branch skips it.
                _dataContext.RuleNotifications.Add(existingEntity);
            }

            if (procedure.Notification.NagType == NagType.BeforeExit && existingEntity.EngineMutexId != _runtimeConfiguration.EngineMutexId)
            {
                existingEntity.EngineMutexId = _runtimeConfiguration.EngineMutexId;
                existingEntity.NotificationCount = 0;
            }

            existingEntity.NotificationCount++;
            existingEntity.LastNotificationTimestamp = DateTime.Now.ToString(CveDataStoreContext.DateTimeFormat, CultureInfo.InvariantCulture);

            _dataContext.SaveChanges();
        }

        public int GetNotificationCount(string uuid, PolicyType policyType)
        {
            var existingEntity = GetRecord(uuid, policyType);
            // A rule with no row reports 0 notifications.
            return existingEntity?.NotificationCount ?? 0;
        }

        /// <summary>
        /// Muting a rule that has never been notified does nothing, because no row is created.
        /// </summary>
        public void MuteNotifications(string uuid, PolicyType policyType)
        {
            var existingEntity = GetRecord(uuid, policyType);

            if (existingEntity != null)
            {
                existingEntity.MutedTimestamp = DateTime.Now.ToString(CveDataStoreContext.DateTimeFormat, CultureInfo.InvariantCulture);
                _dataContext.SaveChanges();
            }
        }

        public void DeleteNotifications(string uuid, PolicyType policyType)
        {
            var existingEntity = GetRecord(uuid, policyType);

            if (existingEntity != null)
            {
                _dataContext.Remove(existingEntity);
                _dataContext.SaveChanges();
            }
        }

        /// <summary>
        /// Returns default(DateTime), the minimum value, when no row exists.
        /// </summary>
        public DateTime GetLastNotificationTimeStamp(string uuid, PolicyType policyType)
        {
            var existingEntity = GetRecord(uuid, policyType);
            if (existingEntity != null)
            {
                return DateTime.ParseExact(existingEntity.LastNotificationTimestamp, CveDataStoreContext.DateTimeFormat, CultureInfo.InvariantCulture);
            }

            return new DateTime();
        }

        public DateTime GetMutedTimestamp(string uuid, PolicyType policyType)
        {
            var existingEntity = GetRecord(uuid, policyType);
            // A row that was never muted also yields default(DateTime).
            if (existingEntity != null && existingEntity.MutedTimestamp != null)
            {
                return DateTime.ParseExact(existingEntity.MutedTimestamp, CveDataStoreContext.DateTimeFormat, CultureInfo.InvariantCulture);
            }

            return new DateTime();
        }

        /// <summary>
        /// The product id and version come from InitializeData, so different products share the
        /// table without seeing each other's rows. SingleOrDefault returns null on no match.
        /// </summary>
        private RuleNotificationEntity GetRecord(string uuid, PolicyType policyType)
        {
            string productId = _initData.ProductId;
            string productVersion = _initData.ProductVersion;

            var query = _dataContext.RuleNotifications.Where(r =>
                r.ProductId == productId &&
                r.ProductVersion == productVersion &&
                r.PolicyType == policyType &&
                r.RuleUuid == uuid);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// Builds the row with a zero count but does not attach it to the context; the caller must
        /// add it.
        /// </summary>
        private RuleNotificationEntity CreateRecord(string uuid, PolicyType policyType)
        {
            var record = new RuleNotificationEntity
            {
                ProductId = _initData.ProductId,
                ProductVersion = _initData.ProductVersion,
                PolicyType = policyType,
                RuleUuid = uuid,
                EngineMutexId = _runtimeConfiguration.EngineMutexId,
                NotificationCount = 0
            };

            return record;
        }
    }
}
