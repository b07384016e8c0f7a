namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// A certificate asset. Data (base64 PFX), Password and Path are only set while a new
    /// certificate is uploaded from a file.
    /// </summary>
    public sealed class AutomationCertificate : AutomationEntity
    {
        public AutomationCertificate(string name)
            : base(name)
        {
        }

        public string Data { get; set; } = string.Empty;

        public DateTimeOffset? ExpiryTime { get; set; }

        public bool IsExportable { get; set; }

        public string Password { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;

        public string Thumbprint { get; set; } = string.Empty;
    }
}
