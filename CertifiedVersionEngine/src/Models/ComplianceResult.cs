using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.Store;
using System;
using System.ComponentModel.DataAnnotations;

namespace CertifiedVersionEngine.Models
{
    /// <summary>
    /// Represents the result of a policy rule evaluation for a device or OS
    /// </summary>
    public class ComplianceResult
    {
        /// <summary>
        /// Defaults mean "no policy" (empty Uuid) and allow "remind me later"; Result starts as
        /// Compliant, the first enum value.
        /// </summary>
        public ComplianceResult()
        {
            Uuid = Guid.Empty;
            AllowRemindMeLater = true;
        }

        /// <summary>
        /// Result type of a rule evaluation
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Device or OS matches defined patterns
            /// </summary>
            Compliant,
            /// <summary>
            /// Encountered issues reading device or OS parameters
            /// </summary>
            Error,
            /// <summary>
            /// Device or OS does not match defined patterns
            /// </summary>
            NonCompliant,
        }

        /// <summary>
        /// Result
        /// </summary>
        public ResultType Result { get; set; }

        /// <summary>
        /// Message associated with the compliance result
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// Specifies if user should be nagged or forced to remediate
        /// </summary>
        public DataModel.Enums.Action Action { get; set; }

        /// <summary>
        /// Policy ID
        /// </summary>
        public Guid Uuid { get; set; }

        /// <summary>
        /// true  - if action type = nag , force
        /// false - if action type = block 
        /// </summary>
        public bool AllowRemindMeLater { get; set; }

        /// <summary>
        /// Null on a parse error in the OS evaluation and on the database default result.
        /// </summary>
        public PolicyType? PolicyType { get; set; }

        /// <summary>
        /// Copied from NotificationConfig for a non-compliant result so the client knows the snooze
        /// length.
        /// </summary>
        public int NotificationMuteTimeInSeconds { get; set; }
    }
}
