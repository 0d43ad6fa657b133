/*
 * Carries the mute period in seconds that applies after a "remind me later".
 */
namespace CertifiedVersionEngine.NotificationLimiter
{
    public class NotificationConfig
    {
        public int NotificationMuteTimeInSeconds { get; set; }
    }
}
