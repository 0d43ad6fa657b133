/*
 * Declares usage-data events: FeatureEnterEvent returns a Guid that FeatureExitEvent takes back as
 * its eventId, and Feature lists the features these events name.
 */
using System;
using System.Collections.Generic;

namespace CertifiedVersionEngine.Client.UsageData
{
    public interface IUsageDataService
    {
        Guid FeatureEnterEvent(Feature feature, Dictionary<string, string> properties = null);
        void FeatureExitEvent(Guid eventId, Feature feature, Dictionary<string, string> properties = null);
        void DotNetExceptionEvent(Exception exception, Dictionary<string, string> properties);
    }

    public enum Feature
    {
        CheckForPolicyUpdate,
        LoadOperatingSystemVersion,
        PolicyRuleEvaluationListOperatingSystem,
        PolicyRuleEvaluationListDatabaseServer
    }
}
