/*
 * Extensions that derive a license's effective expiry date, whole days remaining, display name and
 * near-expiry flag. IsNearingExpiry calls GetDaysRemaining, which in turn calls
 * GetLeastExpirationDate.
 */
using System;
using Evmeto.Management.Common.Licensing.Model;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    public static class RunbookStudioLicenseExtensions
    {
        /// <summary>
        /// Number of days remaining before licences expire for non-eval
        /// </summary>
        public const int NonEvalLicenseAlertThreshold = 30;

        /// <summary>
        /// Number of days remaining before licences expire for eval
        /// </summary>
        public const int EvalLicenseAlertThreshold = 5;

        /// <summary>
        /// Subtracts dates only, so time of day is ignored: an expiry six days ahead gives 6, and
        /// one already passed gives a negative count.
        /// </summary>
        public static int GetDaysRemaining(this RunbookStudioLicense license)
        {
            var expiry = license.GetLeastExpirationDate();

            // A license with no expiry returns 0, which IsNearingExpiry always treats as nearing
            // expiry.
            if (!expiry.HasValue)
            {
                return 0;
            }

            return (int)(expiry.Value.Date - DateTime.Now.Date).TotalDays;
        }

        /// <summary>
        /// Evaluation licenses take the earlier of ExpiryDate and EvaluationPeriodExpiryDate, with
        /// ties going to the latter. Other types use ExpiryDate alone.
        /// </summary>
        public static DateTime? GetLeastExpirationDate(this RunbookStudioLicense license)
        {
            if (license.Type == RunbookStudioLicenseType.Evaluation)
            {
                // When a license is selected that includes an evaluation component, enforce the lower of the
                // expiry date and the evaluation period expiry date
                if (license.ExpiryDate < license.EvaluationPeriodExpiryDate)
                {
                    return license.ExpiryDate;
                }

                return license.EvaluationPeriodExpiryDate;
            }
            else
            {
                return license.ExpiryDate;
            }
        }

        /// <summary>
        /// Unlisted type values fall through to Invalid.
        /// </summary>
        public static string GetLicenseTypeName(this RunbookStudioLicense license)
        {
            switch (license.Type)
            {
                case RunbookStudioLicenseType.Evaluation:
                    return "Evaluation";
                case RunbookStudioLicenseType.Client:
                    return "Client";
                case RunbookStudioLicenseType.Server:
                    return "Server (Starter)";
                case RunbookStudioLicenseType.ServerHighAvailability:
                    return "Server (Professional)";
                case RunbookStudioLicenseType.Site:
                    return "Site";
                default:
                    return "Invalid";
            }
        }

        public static bool IsNearingExpiry(this RunbookStudioLicense license)
        {
            // Thresholds are inclusive: exactly 5 days left on an evaluation license, or 30 on any
            // other, already counts.
            var threshold = license.Type == RunbookStudioLicenseType.Evaluation
                ? EvalLicenseAlertThreshold
                : NonEvalLicenseAlertThreshold;

            return license.GetDaysRemaining() <= threshold;
        }
    }
}
