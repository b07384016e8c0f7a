using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

using EnsureThat;

using DynamicData;

using FluentResults;

using Flurl;

using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Licensing.Model;
using Evmeto.Management.Common.Licensing.Validator;

using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

using Microsoft.EntityFrameworkCore;

using NLog;

namespace Evmeto.RunbookStudio.Services;

public sealed class LicenseService : ReactiveObject, ILicenseService
{
    private const int StarterVersionRunbookMax = 25;
    private const string LicenseKeyField = "LicenseKey";
    private readonly SerialDisposable _cancelLicenseCheck = new();
    private readonly CompositeDisposable _cleanUp;
    private readonly Dictionary<EntitlementKey, Entitlement?> _entitlementCache = new();
    private readonly SourceList<SmartModuleLicense> _moduleLicenses = new();
    private readonly Lazy<string> _fingerprint;
    private readonly Lazy<Guid> _systemId;
    private readonly IAzureService _azureService;
    private readonly IFileService _fileService;
    private readonly IModulesService _modules;
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;
    private readonly ObservableAsPropertyHelper<AutomationAccount?> _activeAccount;
    private RunbookStudioLicense? _appLicense;

    public LicenseService(string licenseFolder, IDbContextFactory<AutomationDbContext> dbContextFactory,
        IAzureService azureService, IModulesService modules, IFileService fileService)
    {
        _dbContextFactory = EnsureArg.IsNotNull(dbContextFactory);
        _azureService = EnsureArg.IsNotNull(azureService);
        _fileService = EnsureArg.IsNotNull(fileService);
        _modules = EnsureArg.IsNotNull(modules);
        LicenseFolder = EnsureArg.IsNotNull(licenseFolder);
        SmartModuleLicenses = _moduleLicenses.AsObservableList();

        // The system id is read from the file service on first use only.
        _systemId = new Lazy<Guid>(fileService.GetSystemId);
        _fingerprint = new Lazy<string>(() => SystemId.ToString("D"));

        CancellationTokenSource cancellationSource = new();
        // The first hourly check starts here with a token from a local source.
        StartPeriodicLicenseCheck(cancellationSource.Token);

        _activeAccount = _azureService.WhenAnyValue(x => x.ActiveAutomationAccount)
            .ToProperty(this, x => x.ActiveAccount, scheduler: null);

        _cleanUp = new CompositeDisposable(
        [
            _moduleLicenses,
            SmartModuleLicenses,
            _cancelLicenseCheck,
            _activeAccount
        ]);
    }

    /// <summary>
    /// The selected Automation account.
    /// </summary>
    public AutomationAccount? ActiveAccount => _activeAccount.Value;

    /// <summary>
    /// The folder used to store license files.
    /// </summary>
    public string LicenseFolder { get; }

    public bool IsRunbookUploadAllowed(string runbookName)
    {
        // Uploads are refused while no account is selected, before a licence check has set a
        // status, and while the licence is not valid (missing, refused or expired).
        if (ActiveAccount is null || AppLicenseStatus is not { IsValid: true })
        {
            return false;
        }

        // The starter cap counts every runbook in the local database, across all accounts.
        bool isStarterVersion = AppLicenseStatus.IsStarterVersion;
        if (isStarterVersion)
        {
            using AutomationDbContext dbContext = _dbContextFactory.CreateDbContext();
            int runbookCount = dbContext.Runbooks.Count();
            // With a cap of 25, a count of 24 still allows the upload and a count of 25 refuses
            // it.
            return runbookCount < StarterVersionRunbookMax;
        }

        return true;
    }

    /// <summary>
    /// The status of the Runbook Studio license.
    /// </summary>
    public AppLicenseStatus? AppLicenseStatus
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public void Dispose() => _cleanUp.Dispose();

    /// <summary>
    /// Adds a Runbook Studio license file.
    /// </summary>
    /// <param name="licenseFile">The path to the license file.</param>
    public void AddApplicationLicense(string licenseFile)
    {
        Logger.Info("Adding Runbook Studio license " + licenseFile + ".");

        // Assigning to the serial disposable disposes the source it held before. The new token
        // drives the check started at the end of this method.
        var cancelLicenseCheck = new CancellationTokenSource();
        _cancelLicenseCheck.Disposable = cancelLicenseCheck;

        string tempDir = _fileService.CreateTempDirectory();

        try
        {
            string licenseFileName = Path.GetFileName(licenseFile);
            string tempLicenseFile = Path.Combine(tempDir, licenseFileName);

            // Validate a copy in a fresh temp folder so the validator sees only this file and not
            // the licences already installed.
            _fileService.CopyFile(licenseFile, tempLicenseFile, overWrite: false);

            (RunbookStudioLicense licenseData, AppLicenseStatus status) = ValidateAppLicense(tempDir);

            // Copy the license file only if it's valid
            var destinationFile = Path.Combine(LicenseFolder, licenseFileName);
            // Reached only if ValidateAppLicense did not throw. The install copies from the
            // original path and replaces any file of the same name.
            _fileService.CopyFile(licenseFile, destinationFile, overWrite: true);
            _appLicense = licenseData;
            AppLicenseStatus = status;
        }
        catch (Exception ex)
        {
            string message = $"Failed to add Runbook Studio license. {ex.Message}";
            Logger.Error(message);
            throw new RunbookStudioException(message);
        }
        finally
        {
            // The temp folder is removed on both success and failure.
            _fileService.DeleteDirectory(tempDir, recursive: true);
        }

        // Skipped when the install throws, because the catch rethrows.
        StartPeriodicLicenseCheck(cancelLicenseCheck.Token);
    }

    /// <summary>
    /// Adds a Smart Module license file.
    /// </summary>
    /// <param name="licenseFile">The path to the license file.</param>
    public void AddModuleLicense(string licenseFile)
    {
        Logger.Info("Adding module license file " + licenseFile + ".");

        try
        {
            // One licence file can hold several modules, so after the copy the whole list is
            // rebuilt from every file in the folder.
            var destinationFile = Path.Combine(LicenseFolder, Path.GetFileName(licenseFile));
            _fileService.CopyFile(licenseFile, destinationFile, overWrite: true);

            // Validate the module licenses
            ValidateModuleLicensesImpl();
        }
        catch (LicensingException ex)
        {
            string message = $"Failed to add module license file. {ex.Message}";
            Logger.Error(message);
            throw new RunbookStudioException(message);
        }
    }

    public string ErrorMessage { get; private set; } = string.Empty;

    /// <summary>
    /// The device fingerprint.
    /// </summary>
    public string FingerPrint => _fingerprint.Value;

    /// <summary>
    /// Gets the license key for a module.
    /// </summary>
    /// <param name="moduleName">The name of the module.</param>
    /// <param name="automationAccount">The <see cref="AutomationAccount" />.</param>
    /// <returns>A string containing the license key for the licensed module.</returns>
    public string GetModuleLicenseKey(string moduleName, AutomationAccount automationAccount)
    {
        ArgumentNullException.ThrowIfNull(moduleName);
        ArgumentNullException.ThrowIfNull(automationAccount);

        try
        {
            using var dbContext = _dbContextFactory.CreateDbContext();

            var subscription = dbContext.Subscriptions
                .AsNoTracking()
                .FirstOrDefault(s => s.Id == automationAccount.SubscriptionId)
                    ?? throw new LicensingException("Subscription not found for the given automation account.");

            // The entitlement's string form is the licence key. A module without a ModuleId, or
            // without an entitlement, yields an empty string.
            return ValidateModule(moduleName, subscription) is Entitlement e ? e.ToString() : string.Empty;
        }
        catch (LicensingException)
        {
            // We are either not licensed to run the script, or there was a problem validating the license
        }

        // An empty string covers both the unlicensed case and a validation failure.
        return string.Empty;
    }

    /// <inheritdoc />
    public void RequestClientLicense()
    {
        try
        {
            OpenUrl("https://www.vendor.example/runbook-studio-license-configuration-form"
                .AppendQueryParam("Device", FingerPrint)
                .AppendQueryParam("RBSLicenseType", "Client"));
        }
        catch (Win32Exception ex)
        {
            throw new RunbookStudioException(ex.Message);
        }
    }

    /// <summary>
    /// Opens the URL to the module license application form in the default browser.
    /// </summary>
    public void RequestModuleLicense()
    {
        try
        {
            OpenUrl("https://www.vendor.example/integration-module-license-configuration-form/");
        }
        catch (Win32Exception ex)
        {
            throw new RunbookStudioException(ex.Message);
        }
    }

    public void RequestServerLicense()
    {
        try
        {
            OpenUrl("https://www.vendor.example/runbook-studio-license-configuration-form/"
            .AppendQueryParam("Device", SystemId.ToString("D"))
            .AppendQueryParam("RBSLicenseType", "Server"));
        }
        catch (Win32Exception ex)
        {
            throw new RunbookStudioException(ex.Message);
        }
    }

    /// <summary>
    /// Smart module licenses found in the license folder.
    /// </summary>
    /// <remarks>
    /// Note a single smart module license file can contain licenses for multiple modules,
    /// hence why this isn't an <see cref="IObservableDictionary{TObject,TKey}"/>.
    /// </remarks>
    public IObservableList<SmartModuleLicense> SmartModuleLicenses { get; }

    /// <summary>
    /// The Runbook Studio system, used as an identifier in one-time validation tokens.
    /// </summary>
    public Guid SystemId => _systemId.Value;

    /// <inheritdoc />
    public async Task<Result> UpdateLicenseKeyAsync(AutomationConnection connection,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(connection);

        try
        {
            string moduleName = connection.ConnectionType.Name;
            Subscription account = connection.Account.Subscription;
            // Throws LicensingException when the licence is invalid or expired, and returns null
            // when there is simply no entitlement.
            Entitlement? entitlement = await ValidateModuleAsync(moduleName, account);
            if (entitlement is null)
            {
                return Result.Fail($"No entitlement was found for module {moduleName}.");
            }

            // Add the license key to the connection field values
            connection.FieldValues[LicenseKeyField] = entitlement.ToString()!;

            // Update the connection to write license key back to Azure.
            await _azureService.UpdateAsync(connection);
            return Result.Ok();
        }
        catch (LicensingException)
        {
            // No entitlement found for the module and subscription.
            return Result.Fail($"Failed to update license for connection {connection.Name}.");
        }
    }

    /// <inheritdoc />
    public async Task<Result> UpdateLicenseKeysAsync(Subscription subscription,
        CancellationToken cancellationToken = default)
    {
        await using AutomationDbContext dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var accounts = dbContext.Accounts.AsNoTracking().Where(a => a.SubscriptionId == subscription.Id);

        var combinedResult = Result.Ok();
        foreach (AutomationAccount account in accounts)
        {
            Result updateResult = await UpdateLicenseKeysAsync(account, cancellationToken);
            // Merge keeps the reasons from every account, so one failed account does not hide the
            // others.
            combinedResult = Result.Merge(combinedResult, updateResult);
        }
        return combinedResult;
    }

    /// <inheritdoc />
    public async Task<Result> UpdateLicenseKeysAsync(AutomationAccount account,
        CancellationToken cancellationToken = default)
    {
        await using AutomationDbContext dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var connections = dbContext.Connections.AsNoTracking().Where(c => c.AccountId == account.Id);

        var combinedResult = Result.Ok();
        foreach (var connection in connections)
        {
            // Each connection is handled on its own. A failure is recorded as an error named after
            // the connection, and processing goes on.
            if ((await UpdateLicenseKeyAsync(connection, cancellationToken)).IsSuccess)
            {
                combinedResult.WithSuccess(connection.Name);
                continue;
            }

            combinedResult.WithError(connection.Name);
        }
        return combinedResult;
    }

    /// <summary>
    /// Validates the Runbook Studio license.
    /// </summary>
    /// <returns>True if the license is valid, false otherwise.</returns>
    public async Task<bool> ValidateApplicationLicense()
    {
        try
        {
            await Task.Run(ValidateApplicationImpl);
            ErrorMessage = string.Empty;
            return true;
        }
        catch (LicensingException ex) when ("LicenseExpired".Equals(ex.ErrorCode, StringComparison.OrdinalIgnoreCase))
        {
            ErrorMessage = $"License has expired. {ex.Message}";
            Logger.Warn(ErrorMessage);
            // Every failure path clears _appLicense and replaces the status, so
            // IsRunbookUploadAllowed sees a non-null but invalid status.
            AppLicenseStatus = new AppLicenseStatus { IsValid = false, IsExpired = true };
            _appLicense = null;
            return false;
        }
        catch (LicensingException ex)
        {
            ErrorMessage = $"Unable to find a valid Runbook Studio license. {ex.Message}";
            Logger.Warn(ErrorMessage);
            AppLicenseStatus = new AppLicenseStatus { IsValid = false, IsExpired = false };
            _appLicense = null;
            return false;
        }
        catch (FileNotFoundException)
        {
            ErrorMessage = "Unable to find a valid Runbook Studio license. No license file was found.";
            Logger.Warn(ErrorMessage);
            AppLicenseStatus = new AppLicenseStatus { IsValid = false, IsExpired = false };
            _appLicense = null;
            return false;
        }
    }

    /// <summary>
    /// Validates the module licenses.
    /// </summary>
    /// <returns>True if the licenses are valid, false otherwise.</returns>
    public async Task<bool> ValidateModuleLicenses()
    {
        try
        {
            await Task.Run(ValidateModuleLicensesImpl);
            return true;
        }
        catch (LicensingException ex)
        {
            Logger.Info("Module license validation failed. " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Determines if a module requires a license.
    /// </summary>
    /// <param name="moduleName">The name of the module.</param>
    /// <returns>True if a license is required, false otherwise.</returns>
    public bool IsLicenseRequired(string moduleName)
    {
        // A module needs a licence exactly when its discovery type carries a ModuleId.
        return _modules.LookupModule(moduleName).ValueOrDefault()?.DiscoveryType?.ModuleId is Guid;
    }

    /// <summary>
    /// Validates the module license asynchronously.
    /// </summary>
    /// <param name="moduleId">The ID of the module.</param>
    /// <param name="subscription">The <see cref="Subscription" />.</param>
    /// <returns>The entitlement for the module associated with the given subscription,
    /// or <see langword="null"/> if no entitlement exists.</returns>
    /// <exception cref="LicensingException">Thrown if the license is invalid or expired.</exception>
    public async Task<Entitlement?> ValidateModuleAsync(Guid moduleId, Subscription subscription)
    {
        return await Task.Run(() => ValidateModule(moduleId, subscription));
    }

    /// <summary>
    /// Validates the module license asynchronously.
    /// </summary>
    /// <param name="moduleName">The name of the module.</param>
    /// <returns>The entitlement for the module associated with the given subscription,
    /// or <see langword="null"/> if no entitlement exists.</returns>
    /// <exception cref="LicensingException">Thrown if the license is invalid or expired.</exception>
    public async Task<Entitlement?> ValidateModuleAsync(string moduleName, Subscription subscription)
    {
        Guid? moduleId = _modules.LookupModule(moduleName).ValueOrDefault()?.DiscoveryType?.ModuleId;
        // A module without a ModuleId needs no licence, so it returns null instead of throwing.
        if (!moduleId.HasValue)
        {
            return null;
        }

        return await ValidateModuleAsync(moduleId.Value, subscription);
    }

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private async Task<bool> OnPeriodicLicenseCheck()
    {
        Logger.Info("Running periodic license check.");

        await ValidateApplicationLicense();
        await ValidateModuleLicenses();
        return true;
    }

    private static void OpenUrl(Url url)
    {
        // UseShellExecute hands the URL to the default browser. Win32Exception from a failed
        // launch is turned into RunbookStudioException by callers.
        Process.Start(new ProcessStartInfo { FileName = url.ToString(), UseShellExecute = true });
    }

    private void StartPeriodicLicenseCheck(CancellationToken cancellationToken)
    {
        // First tick comes one minute after the hour mark from TopOfTheHour, then one every hour.
        // The subscription lives until the given token is cancelled, and the bool results are
        // ignored.
        Observable.Timer(DateTimeOffset.Now.TopOfTheHour().AddMinutes(1), TimeSpan.FromHours(1))
            .SelectMany(async _ => await OnPeriodicLicenseCheck())
            .Subscribe(cancellationToken);
    }


    private void ValidateApplicationImpl()
    {
        Logger.Info("Validating Runbook Studio license...");

        (RunbookStudioLicense appLicense, AppLicenseStatus status) = ValidateAppLicense(LicenseFolder);

        _appLicense = appLicense;
        AppLicenseStatus = status;
    }

    private static (RunbookStudioLicense, AppLicenseStatus) ValidateAppLicense(string location)
    {
        RunbookStudioLicense appLicense = new RunbookStudioLicenseValidator(location).Validate();

        AppLicenseStatus status = new()
        {
            IsValid = true,
            IsExpired = false,
            DaysRemaining = appLicense.GetDaysRemaining(),
            ExpirationDate = appLicense.GetLeastExpirationDate() ?? DateTime.MinValue,
            LicenseType = appLicense.GetLicenseTypeName(),
            IsNearingExpiration = appLicense.IsNearingExpiry(),
            IsStarterVersion = appLicense.Type == RunbookStudioLicenseType.Starter
        };

        return (appLicense, status);
    }

    private Entitlement? ValidateModule(string moduleName, Subscription subscription)
    {
        Guid? moduleId = _modules.LookupModule(moduleName).ValueOrDefault()?.DiscoveryType?.ModuleId;
        if (moduleId is Guid id)
        {
            return ValidateModule(id, subscription);
        }

        return null;
    }

    private Entitlement? ValidateModule(Guid moduleId, Subscription subscription)
    {
        Logger.Info($"Validating license for module {moduleId:D} and subscription {subscription.Id}...");

        EntitlementKey key = new(moduleId, subscription.SubscriptionId, subscription.TenantId);

        // Null entitlements are cached too, so a module with no entitlement is not revalidated
        // until ValidateModuleLicensesImpl clears the cache. Exceptions are not cached.
        if (_entitlementCache.TryGetValue(key, out Entitlement? entitlement))
        {
            return entitlement;
        }

        // The validator gets the module id in upper-case "D" form and the tenant id in invariant
        // "D" form.
        entitlement = new ModuleLicenseValidator(LicenseFolder)
            .Validate(key.ModuleId.ToString("D", CultureInfo.InvariantCulture).ToUpperInvariant(),
                key.SubscriptionId, key.TenantId.ToString("D", CultureInfo.InvariantCulture));

        _entitlementCache[key] = entitlement;

        return entitlement;
    }

    private void ValidateModuleLicensesImpl()
    {
        var validator = new ModuleLicenseValidator(LicenseFolder);

        _moduleLicenses.Edit(updater =>
        {
            updater.Clear();
            // Clearing the cache in the same edit as the list rebuild makes later lookups validate
            // against the files as they are now.
            _entitlementCache.Clear();

            foreach (Module module in validator.GetModules())
            {
                // Entries whose id is not a Guid are skipped without error.
                if (!Guid.TryParse(module.Id, out Guid moduleId))
                {
                    continue;
                }

                // SmartModuleLicenseType needs a member with the same name as module.Type.
                // Otherwise Enum.Parse throws ArgumentException, which callers catching only
                // LicensingException do not handle.
                var licenseType = Enum.Parse<SmartModuleLicenseType>(module.Type.ToString());

                SmartModuleLicense moduleLicense = new(moduleId)
                {
                    ModuleName = module.Name,
                    LicenseType = licenseType,
                    ExpiryTime = module.ExpiryDate?.ToUniversalTime(),
                    Tenants = module.TenantList.Tenants.Select(x => Guid.Parse(x.Id)).ToList(),
                    Subscriptions = module.SubscriptionList.Subscriptions.Select(x => Guid.Parse(x.Id)).ToList()
                };

                updater.Add(moduleLicense);
            }
        });
    }
}
