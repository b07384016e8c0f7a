namespace Evmeto.Management.Common.Licensing.Model
{
    /// <summary>
    /// The editions a Runbook Studio licence can be issued for.
    /// </summary>
    public enum RunbookStudioLicenseType
    {
        Evaluation,
        Client,
        Server,
        ServerHighAvailability,
        Site,
        Starter
    }
}
