/*
 * Backs the product-information area. It shows version and build numbers read from the running
 * assembly's file version. Its commands copy those numbers, open the about, license and
 * diagnostics dialogs, and start the feedback link. Diagnostics collects its report asynchronously
 * through a helper built from the discovery and license services, then shows the result in a
 * dialog.
 */
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class ProductInformationViewModel : ReactiveObject
{
    private readonly IDialogService _dialogService;
    private readonly IDiscoveryService _discoveryService;
    private readonly ILicenseService _licenseService;

    /// <summary>
    /// Displays product information
    /// </summary>
    /// <param name="dialogService">Dialog service</param>
    /// <param name="discoveryService">Discovery service</param>
    /// <param name="licenseService">License service</param>
    public ProductInformationViewModel(IDialogService dialogService, IDiscoveryService discoveryService, ILicenseService licenseService)
    {
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _discoveryService = EnsureThat.Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        _licenseService = EnsureThat.Ensure.Any.IsNotNull(licenseService, nameof(licenseService));

        var assemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        Version = $"{assemblyInfo.FileMajorPart}.{assemblyInfo.FileMinorPart}";
        Build = $"{assemblyInfo.FileBuildPart}.{assemblyInfo.FilePrivatePart}";

        About = ReactiveCommand.Create(ShowAboutDialog);
        CopyVersionToClipboard = ReactiveCommand.Create(() => Clipboard.SetText($"{Version}.{Build}"));
        LicenseInformation = ReactiveCommand.Create(ShowLicenseInformationDialog);

        Diagnostics = ReactiveCommand.CreateFromTask(OnDiagnosticsAsync);
        // UseShellExecute lets the shell open the configured feedback URI with its default
        // handler. It defaults to false on .NET Core and later, in which case Process.Start would
        // try to run the URI as an executable.
        SendFeedback = ReactiveCommand.Create(() => { Process.Start(new ProcessStartInfo(Properties.Settings.Default.FeedbackUri) { UseShellExecute = true }); });
    }

    /// <summary>
    /// Build number
    /// </summary>
    public string Build { get; }

    /// <summary>
    /// Opens the diagnostics page
    /// </summary>
    public ReactiveCommand<Unit, Unit> Diagnostics { get; }

    /// <summary>
    /// Shows the about dialog
    /// </summary>
    public ICommand About { get; }

    /// <summary>
    /// Opens a URL for sending feedback
    /// </summary>
    public ReactiveCommand<Unit, Unit> SendFeedback { get; }

    /// <summary>
    /// Displays license details
    /// </summary>
    public ICommand LicenseInformation { get; }

    /// <summary>
    /// Copies the version text to the clipboard
    /// </summary>
    public ReactiveCommand<Unit, Unit> CopyVersionToClipboard { get; }

    /// <summary>
    /// Application version number
    /// </summary>
    public string Version { get; }

    public void ShowAboutDialog()
    {
        _dialogService.ShowAboutDialog();
    }

    public void ShowLicenseInformationDialog()
    {
        _dialogService.ShowLicenseInformationDialog();
    }

    private async Task OnDiagnosticsAsync()
    {
        // A new helper is built on every run, so each report is collected afresh from the two
        // services.
        var diagnosticsHelper = new DiagnosticsHelper(_discoveryService, _licenseService);
        var result = await diagnosticsHelper.GetDiagnosticsAsync();
        _dialogService.ShowDiagnosticsDialog(result);
    }
}
