/*
 * Lists the module licenses known to the license service and lets the user add one from a file,
 * request one, or open the details of a selected license. The constructor binds the service's
 * SmartModuleLicenses change set into a read-only collection the view can bind to. That change set
 * is sorted by module name and moved to the main thread first. The subscription lives in _cleanUp
 * until Dispose. Both commands catch RunbookStudioException and show its message in an error
 * dialog; other exception types still reach the command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class ModuleLicenseInformationViewModel : ReactiveObject, IDisposable
{
    private const string ModuleFileFilter = "Integration Module License (*.kaml)|*.kaml|All Files (*.*)|*.*";

    private SmartModuleLicense _activeModuleLicense;

    private readonly IDisposable _cleanUp;
    private readonly IDialogService _dialogService;
    private readonly ILicenseService _licenseService;
    /// <summary>
    /// Filled by Bind in the constructor and kept in step with the service's source list; the view
    /// reads it through ModuleLicenses.
    /// </summary>
    private readonly ReadOnlyObservableCollection<SmartModuleLicense> _moduleLicenses;

    public ModuleLicenseInformationViewModel(IDialogService dialogService, ILicenseService licenseService)
    {
        _licenseService = EnsureThat.Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

        // ObserveOn comes before Bind, so the bound collection is only changed on the main thread,
        // as WPF bindings require. Moving Bind ahead of it would update the collection on whatever
        // thread the service publishes from.
        var moduleSub = _licenseService.SmartModuleLicenses
            .Connect()
            .Sort(SortExpressionComparer<SmartModuleLicense>.Ascending(x => x.ModuleName))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _moduleLicenses)
            .Subscribe();

        AddLicense = ReactiveCommand.Create(OnAddLicense);
        RequestLicense = ReactiveCommand.Create(OnRequestLicense);

        // Holds the subscription owned by this instance; disposing it in Dispose stops further
        // updates to ModuleLicenses.
        _cleanUp = new CompositeDisposable
        {
            moduleSub
        };
    }

    public SmartModuleLicense ActiveModuleLicense { get => _activeModuleLicense; set => this.RaiseAndSetIfChanged(ref _activeModuleLicense, value); }

    /// <summary>
    /// Opens the dialog to add a license via a file
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddLicense { get; }

    public ReadOnlyObservableCollection<SmartModuleLicense> ModuleLicenses => _moduleLicenses;

    /// <summary>
    /// Opens the dialog to request a trial license
    /// </summary>
    public ReactiveCommand<Unit, Unit> RequestLicense { get; }

    /// <inheritdoc />
    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    /// <summary>
    /// Shows information about the selected license
    /// </summary>
    /// <param name="license">License to view</param>
    public void ShowLicenseInformation(SmartModuleLicense license)
    {
        _dialogService.ShowLicenseInformationDialog(license);
    }

    /// <summary>
    /// Opens the dialog to add a license via a file
    /// </summary>
    private void OnAddLicense()
    {
        try
        {
            var files = _dialogService.ShowOpenFileDialog(filter: ModuleFileFilter);
            var moduleLicensePath = files.FirstOrDefault();

            // Returns quietly when no path is chosen, before the busy status is set or the service
            // is called.
            if (string.IsNullOrEmpty(moduleLicensePath))
            {
                return;
            }

            ApplicationStatus.IsBusy();
            _licenseService.AddModuleLicense(moduleLicensePath);
        }
        catch (RunbookStudioException ex)
        {
            // Only RunbookStudioException is caught; its message is shown and the command
            // completes normally.
            _dialogService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Opens the dialog to request a trial license
    /// </summary>
    private void OnRequestLicense()
    {
        try
        {
            ApplicationStatus.IsBusy();
            _licenseService.RequestModuleLicense();
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError(ex.Message);
        }
    }
}
