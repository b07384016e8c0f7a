using System.Globalization;

namespace Evmeto.RunbookStudio.Models.Licensing
{
    /// <summary>
    /// The outcome of checking the application's licence. The default is not valid.
    /// </summary>
    public sealed class AppLicenseStatus
    {
        public int DaysRemaining { get; set; }

        public DateTime ExpirationDate { get; set; }

        public bool IsExpired { get; set; }

        public bool IsNearingExpiration { get; set; }

        public bool IsStarterVersion { get; set; }

        public bool IsValid { get; set; }

        /// <summary>
        /// The licence type's display name.
        /// </summary>
        public string LicenseType { get; set; } = string.Empty;

        /// <summary>
        /// One line for a tooltip, such as "Client license, expires Friday, 1 January 2027".
        /// </summary>
        public override string ToString()
        {
            if (!IsValid)
            {
                return "No valid license";
            }

            string expiry = ExpirationDate.ToString("D", CultureInfo.CurrentCulture);
            return IsExpired ? $"{LicenseType} license, expired {expiry}" : $"{LicenseType} license, expires {expiry}";
        }
    }
}
