using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using RulesEngine.Models;

namespace CertifiedVersionEngine.DataModel.HttpApi
{
    /// <summary>
    /// The contents of a policy file: RulesEngine workflows named after the OperatingSystemWorkflow
    /// and DatabaseServerWorkflow members.
    /// </summary>
    public class Policy
    {
        [Required]
        public List<WorkflowRules> Workflows { get; set; }
    }
}
