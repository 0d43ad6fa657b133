using System;
using CertifiedVersionEngine.DataModel.Enums;

namespace CertifiedVersionEngine.DataModel
{
    /// <summary>
    /// What a matching policy rule asks for, read from the PolicyFail action's context.
    /// </summary>
    public class PolicyProcedure
    {
        public Guid Uuid { get; set; }
        public Enums.Action? Action { get; set; }
        public string? Message { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public PolicyNotification Notification { get; set; } = new PolicyNotification();
    }

    public class PolicyNotification
    {
        /// <summary>
        /// 0 means unlimited.
        /// </summary>
        public int NagCount { get; set; }
        public int NotificationIntervalInSeconds { get; set; }
        public bool AllowRemindMeLater { get; set; }
        public NagType NagType { get; set; }
    }
}
