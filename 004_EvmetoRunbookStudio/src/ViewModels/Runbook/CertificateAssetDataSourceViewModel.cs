/*
 * Lets the user pick an automation certificate for a data source. Available certificates from the
 * certificate service are kept only when their AccountId matches the active automation account.
 * They are then reduced to names, sorted ascending and bound into Certificates on the main thread.
 * Edits to CertificateName are debounced and become a new CertificateAssetDataSource assigned to
 * DataSource, which DoValidate checks with the shared validator. Disposing the instance releases
 * the list subscription held in _cleanUp.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using DynamicData;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class CertificateAssetDataSourceViewModel : DataSourceViewModelBase<CertificateAssetDataSource>
{
    private static readonly CertificateAssetDataSourceValidator Validator = new();

    private readonly ReadOnlyObservableCollection<string> _certificates;
    private readonly IDisposable _cleanUp;

    public CertificateAssetDataSourceViewModel(
        CertificateAssetDataSource dataSource,
        IAzureService azureService,
        IAutomationCertificateService certificateService,
        IMessageService messageService) : base(dataSource, messageService)
    {
        ArgumentNullException.ThrowIfNull(certificateService);

        CertificateName = DataSource.CertificateName;

        // Each change of the active account emits a fresh predicate, which makes Filter
        // re-evaluate every certificate against the new account.
        IObservable<Func<AutomationEntity, bool>> filter =
            azureService
            .WhenAnyValue(x => x.ActiveAutomationAccount)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(BuildFilter);

        // In DynamicData, the thresholds of 100 for Sort and 25 for Bind turn a larger batch of
        // changes into a single reset of the bound collection.
        _cleanUp = certificateService
            .Connect(x => x.IsAvailable())
            .Filter(filter)
            .Transform(x => x.Name)
            .Sort(SortExpressionComparer<string>.Ascending(x => x), SortOptimisations.None, 100)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _certificates, 25, true)
            .Subscribe();

        // Skip(1) ignores the name copied from DataSource above. The throttle waits 250 ms after
        // the last edit, so typing "abc" quickly builds one data source from "abc". A null or
        // empty name yields a default CertificateAssetDataSource.
        this.WhenAnyValue(x => x.CertificateName)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .Select(x => string.IsNullOrEmpty(x) ? new CertificateAssetDataSource() : new CertificateAssetDataSource(x))
            .BindTo(this, x => x.DataSource);
    }

    public string? CertificateName
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public ReadOnlyObservableCollection<string> Certificates => _certificates;

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override ValidationResult DoValidate()
    {
        return Validator.Validate(DataSource);
    }

    private static Func<AutomationEntity, bool> BuildFilter(AutomationAccount? automationAccount)
    {
        // With no active account, automationAccount?.Id is null, so the comparison is against null
        // and only certificates whose AccountId equals null pass.
        return certificate => certificate.AccountId == automationAccount?.Id;
    }
}
