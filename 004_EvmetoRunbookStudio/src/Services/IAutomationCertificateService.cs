using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Certificate assets of automation accounts, held as a keyed change stream.
    /// </summary>
    public interface IAutomationCertificateService
    {
        /// <summary>
        /// Observable stream of connection state changes. 
        /// With connection state 'true' when the service is connecting successfully.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        /// <summary>
        /// Get an observable of AutomationCertificate items
        /// </summary>
        IObservable<IChangeSet<AutomationCertificate, string>> Connect(AutomationAccount account);
        
        /// <summary>
        /// Get an observable of AutomationCertificate items
        /// </summary>
        IObservable<IChangeSet<AutomationCertificate, string>> Connect(Func<AutomationCertificate, bool> predicate = null);

        /// <summary>
        /// Creates a new certificate or updates an existing certificate from the specified account
        /// </summary>
        Task<Result> CreateOrUpdateAsync(AutomationCertificate certificate);

        /// <summary>
        /// Deletes a certificate from the specified account
        /// </summary>
        Task<Result> DeleteAsync(AutomationCertificate certificate);
        
        /// <summary>
        /// Syncs the certificate with the online version, to download the certificate value.
        /// </summary>
        Task<Result> DownloadAsync(AutomationCertificate certificate);

        /// <summary>
        /// Returns whether the specified certificate name is unique to the automation account
        /// </summary>
        bool IsCertificateNameUnique(AutomationAccount account, string name);
    }
}
