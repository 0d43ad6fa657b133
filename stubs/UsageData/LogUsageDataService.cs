// Stand-in for the outside usage-data service: it writes each event to the engine's log.
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace CertifiedVersionEngine.Client.UsageData
{
    public class LogUsageDataService : IUsageDataService
    {
        public Guid FeatureEnterEvent(Feature feature, Dictionary<string, string> properties = null)
        {
            var eventId = Guid.NewGuid();
            Log.Information("Usage: enter {Feature} {EventId} {Properties}", feature, eventId, Format(properties));
            return eventId;
        }

        public void FeatureExitEvent(Guid eventId, Feature feature, Dictionary<string, string> properties = null)
        {
            Log.Information("Usage: exit {Feature} {EventId} {Properties}", feature, eventId, Format(properties));
        }

        public void DotNetExceptionEvent(Exception exception, Dictionary<string, string> properties)
        {
            Log.Information("Usage: exception {Type}: {Message} {Properties}", exception.GetType().Name, exception.Message, Format(properties));
        }

        private static string Format(Dictionary<string, string> properties)
        {
            return properties == null ? "" : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        }
    }
}
