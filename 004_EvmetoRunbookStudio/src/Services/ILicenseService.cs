/*
 * Declares a disposable service for application and module licenses. It exposes the current
 * license status, an error message, a fingerprint, a system id and an observable list of module
 * licenses, and it adds and requests licenses, validates them and updates license keys on
 * automation connections, subscriptions and accounts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;

namespace Evmeto.RunbookStudio.Services
{
    public interface ILicenseService : IDisposable
    {
        AppLicenseStatus AppLicenseStatus { get; }
        string ErrorMessage { get; }
        string FingerPrint { get; }
        IObservableList<SmartModuleLicense> SmartModuleLicenses { get; }
        Guid SystemId { get; }
        void AddApplicationLicense(string licenseFile);
        void AddModuleLicense(string licenseFile);
        /// <summary>
        /// A module license key is looked up per module name and automation account.
        /// </summary>
        string GetModuleLicenseKey(string moduleName, AutomationAccount automationAccount);
        void RequestClientLicense();
        void RequestModuleLicense();
        void RequestServerLicense();

        /// <summary>
        /// The three key update methods return a FluentResults Result and accept a
        /// CancellationToken that defaults to none.
        /// </summary>
        Task<Result> UpdateLicenseKeyAsync(AutomationConnection connection, CancellationToken cancellationToken=default);
        Task<Result> UpdateLicenseKeysAsync(Subscription subscription, CancellationToken cancellationToken=default);
        Task<Result> UpdateLicenseKeysAsync(AutomationAccount account, CancellationToken cancellationToken=default);
        /// <summary>
        /// Validation is asynchronous and returns a plain bool, not a Result.
        /// </summary>
        Task<bool> ValidateApplicationLicense();
        Task<bool> ValidateModuleLicenses();
        /// <summary>
        /// Synchronous check made per runbook name.
        /// </summary>
        bool IsRunbookUploadAllowed(string runbookName);
    }
}
