/*
 * Tests NotificationLimitHandler against a real store context; each Handler call builds a fresh
 * context and repository for one engine run id, so state reaches later handlers only through the
 * store. The tests pin these rules: a Cumulative NagCount spans runs, BeforeExit counts per run
 * id, a NagCount of 0 or an empty uuid never limits, an interval holds back repeats, and
 * remind-me-later mutes for NotificationMuteTimeInSeconds. In each test the first check returns
 * false and is followed by checks that observe it, so call order matters.
 */
using System;
using CertifiedVersionEngine.Configuration;
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.NotificationLimiter;
using CertifiedVersionEngine.Store;
using Xunit;

namespace CertifiedVersionEngine.Tests
{
    public class NotificationLimitTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own ProductId.
        /// </summary>
        private readonly InitializeData _product = new() { ProductId = Guid.NewGuid().ToString(), ProductVersion = "1.0" };

        /// <summary>
        /// engineMutexId plays the engine run: handlers with the same id share BeforeExit counts
        /// and mutes, different ids do not; muteSeconds sets the mute time, 600 by default.
        /// </summary>
        private NotificationLimitHandler Handler(string engineMutexId, int muteSeconds = 600)
        {
            var context = new CveDataStoreContext();
            context.Database.EnsureCreated();
            var repository = new RuleNotificationRepository(context, _product, new RuntimeConfiguration { EngineMutexId = engineMutexId });
            return new NotificationLimitHandler(repository, new NotificationConfig { NotificationMuteTimeInSeconds = muteSeconds });
        }

        /// <summary>
        /// Each call makes a new Uuid, so procedures from separate calls never share records.
        /// </summary>
        private static PolicyProcedure Procedure(int nagCount, NagType nagType, int interval = 0) => new()
        {
            Uuid = Guid.NewGuid(),
            Notification = new PolicyNotification { NagCount = nagCount, NagType = nagType, NotificationIntervalInSeconds = interval }
        };

        [Fact]
        public void NagCount_LimitsCumulativeNotificationsAcrossRuns()
        {
            var procedure = Procedure(2, NagType.Cumulative);
            // NagCount 2, Cumulative: the checks in run-1 and run-2 are allowed and counted, and
            // the one in run-3 is limited even though that run is new.
            Assert.False(Handler("run-1").HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            Assert.False(Handler("run-2").HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            Assert.True(Handler("run-3").HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            // The same uuid under DatabaseServer has its own count, so it starts unlimited.
            Assert.False(Handler("run-3").HasNotificationLimit(procedure, PolicyType.DatabaseServer));
        }

        [Fact]
        public void BeforeExit_CountsPerEngineRun()
        {
            var procedure = Procedure(1, NagType.BeforeExit);
            var firstRun = Handler("run-1");
            Assert.False(firstRun.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            // NagCount 1, BeforeExit: the second check in run-1 is limited, while run-2 starts
            // from zero.
            Assert.True(firstRun.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            Assert.False(Handler("run-2").HasNotificationLimit(procedure, PolicyType.OperatingSystem));
        }

        [Fact]
        public void ZeroNagCount_AndEmptyUuid_AreNeverLimited()
        {
            var procedure = Procedure(0, NagType.Cumulative);
            var handler = Handler("run-1");
            for (int i = 0; i < 3; i++)
            {
                // NagCount 0 means unlimited, so three checks in a row stay allowed.
                Assert.False(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            }

            // With an empty uuid even a one-hour interval does not hold back the immediate repeat.
            procedure.Uuid = Guid.Empty;
            procedure.Notification.NotificationIntervalInSeconds = 3600;
            Assert.False(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            Assert.False(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
        }

        [Fact]
        public void Interval_SuppressesUntilItPasses()
        {
            var procedure = Procedure(0, NagType.Cumulative, interval: 3600);
            var handler = Handler("run-1");
            Assert.False(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            // The second check falls within 3600 seconds of the first, so it is held back.
            Assert.True(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
        }

        [Fact]
        public void RemindMeLater_MutesForTheConfiguredTime()
        {
            var procedure = Procedure(0, NagType.Cumulative);
            var handler = Handler("run-1");
            // After one RemindMeLater the check is still allowed; after a second one it is
            // limited.
            handler.RemindMeLater(procedure.Uuid.ToString(), PolicyType.OperatingSystem);
            Assert.False(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));

            handler.RemindMeLater(procedure.Uuid.ToString(), PolicyType.OperatingSystem);
            Assert.True(handler.HasNotificationLimit(procedure, PolicyType.OperatingSystem));
            // A handler for run-1 with a 0-second mute time reads the same stored mute and finds
            // it already over.
            Assert.False(Handler("run-1", muteSeconds: 0).HasNotificationLimit(procedure, PolicyType.OperatingSystem));
        }
    }
}
