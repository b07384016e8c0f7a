using System;

namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// A Runbook Studio licence as read from a licence file.
    /// </summary>
    public class RunbookStudioLicense
    {
        public RunbookStudioLicenseType Type { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public DateTime? EvaluationPeriodExpiryDate { get; set; }
    }
}
