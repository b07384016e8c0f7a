/*
 * Presents one automation variable as a child in the tree. Its constructor captures display
 * strings for the times, type and value from the model once. Its commands insert Get or Set
 * variable activities into the active graphical runbook, delete the variable, edit it through a
 * dialog, or download and upload it through the variable service. Download and Upload are enabled
 * only while the Azure service reports a signed-in user, which is tracked as IsConnected on the
 * main-thread scheduler. Each service call returns errors instead of throwing, and they are passed
 * to ShowErrorsIfAny.
 */
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class AutomationVariableViewModel : ResourceViewModel, IEnableDragging, IEnableDelete, IEnableUpdate
{
    private readonly ObservableAsPropertyHelper<bool> _isConnected;
    private readonly IAutomationVariableService _variableService;
    private readonly IDocumentManager _documentManager;
    private readonly IDialogService _dialogService;

    public AutomationVariableViewModel(
        AutomationVariable variable, 
        IAutomationVariableService variableService,
        IDocumentManager documentManager,
        IAzureService azureService,
        IDialogService dialogService,
        IMessageService messageService) 
        : base(variable.Name, messageService)
    {
        _documentManager = Ensure.Any.IsNotNull(documentManager);
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _variableService = variableService;

        Variable = variable;

        SyncStatus = variable.SyncStatus;
        StatusMessage = variable.StatusMessage;

        // Monitor connectedness. The local view is always available, but some commands (download/upload)
        // rely on connecting to the Azure Automation service.
        _isConnected = azureService.WhenAnyValue(x => x.IsSignedIn)
            .ToProperty(this, x => x.IsConnected, initialValue: false, scheduler: RxSchedulers.MainThreadScheduler);

        // A null timestamp shows "-". Otherwise the time is converted to local time and written in
        // the "G" pattern of the invariant culture, so the layout does not depend on the user's
        // locale.
        CloudModifiedTime = variable.CloudLastModifiedOn?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";
        LocalModifiedTime = variable.LastModifiedOn?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";

        // Both strings are computed only once, from the model as it stood at construction.
        DataType = FormatType(variable);
        Value = FormatValue(variable);

        AddToRunbook = ReactiveCommand.Create(OnAddGetActivity);
        SetVariable = ReactiveCommand.Create(OnAddSetActivity);
        Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);
        Update = ReactiveCommand.Create(OnUpdate);

        // Download and Upload can execute only while IsConnected is true, and IsConnected starts
        // as false until the sign-in stream emits.
        var whenConnected = this.WhenAnyValue(x => x.IsConnected);
        Download = ReactiveCommand.CreateFromTask(OnDownloadAsync, whenConnected);
        Upload = ReactiveCommand.CreateFromTask(OnUploadAsync, whenConnected);
    }

    public ReactiveCommand<Unit, Unit> AddToRunbook { get; }

    public string CloudModifiedTime { get; }

    public string DataType { get; }

    public ReactiveCommand<Unit, Unit> Delete { get; }

    public ReactiveCommand<Unit, Unit> Download { get; }

    public bool IsConnected => _isConnected.Value;

    public string LocalModifiedTime { get; }

    public ReactiveCommand<Unit, Unit> SetVariable { get; }

    public ReactiveCommand<Unit, Unit> Update { get; }

    public ReactiveCommand<Unit, Unit> Upload { get; }

    public string Value { get; }
    
    public AutomationVariable Variable { get; }

    private static string FormatType(AutomationVariable variable)
    {
        // An encrypted value cannot be inspected, so the type is reported without parsing.
        if (variable.IsEncrypted)
        {
            return "Unknown (encrypted)";
        }

        if (string.IsNullOrEmpty(variable.Value))
        {
            return "Not specified";
        }

        // The stored value is parsed from JSON and the runtime type of the result picks the label.
        // A parsed int and a parsed long both read "Integer", and any type not listed, such as
        // double, reads "Unknown".
        var value = variable.Value.FromJsonString();

        return value switch
        {
            string => "String",
            int => "Integer",
            long => "Integer",
            DateTime => "DateTime",
            bool => "Boolean",
            _ => "Unknown"
        };
    }

    private static string FormatValue(AutomationVariable variable)
    {
        if (variable.IsEncrypted)
        {
            // Encrypted values are shown as a fixed mask that hides the real value.
            return "**********";
        }

        // A null Value yields null and is shown as "$null", in PowerShell style. A DateTime is
        // formatted by ToStringUtc, a DateTimeOffset uses the round-trip "o" format, and any other
        // value uses ToString, with a null result falling back to an empty string.
        var value = variable.Value?.FromJsonString();

        return value switch
        {
            null => "$null",
            DateTime dateTime => dateTime.ToStringUtc(),
            DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("o"),
            _ => value.ToString()
        } ?? string.Empty;
    }

    /// <summary>
    /// Describes the Get-AutomationVariable cmdlet as one default parameter set with a single
    /// required string parameter, Name.
    /// </summary>
    private static PowerShellCommand GetGetCommand() =>
        new()
        {
            Name = "Get-AutomationVariable",
            ModuleName = "Orchestrator.AssetManagement.Cmdlets",
            ParameterSets = [
                new ParameterSet("Default")
                {
                    IsDefault = true,
                    Syntax = "-Name <string> [<CommonParameters>]",
                    Parameters = new List<Parameter>(1)
                    {
                        new Parameter("Name") {IsRequired = true, TypeName = typeof(string).FullName}
                    }
                }
            ]
        };

    /// <summary>
    /// Describes the Set-AutomationVariable cmdlet as a default parameter set called "Name" with
    /// two required parameters: a string Name and an object Value.
    /// </summary>
    private static PowerShellCommand GetSetCommand() =>
        new()
        {
            Name = "Set-AutomationVariable",
            ModuleName = "Orchestrator.AssetManagement.Cmdlets",
            ParameterSets = [
                new ParameterSet("Name")
                {
                    IsDefault = true,
                    Syntax = "-Name <string> -Value <string> [<CommonParameters>]",
                    Parameters = new List<Parameter>(2)
                    {
                        new Parameter("Name") {IsRequired = true, TypeName = typeof(string).FullName},
                        new Parameter("Value") {IsRequired = true, TypeName = typeof(object).FullName}
                    }
                }
            ]
        };


    private void OnAddGetActivity()
    {
        // Does nothing unless the active document is a graphical runbook. Otherwise it inserts an
        // activity that reads this variable by name.
        if (_documentManager.ActiveDocument is IGraphicalRunbookViewModel runbook)
        {
            runbook.AddGetVariableActivity(Name);
        }
    }

    private void OnAddSetActivity()
    {
        if (_documentManager.ActiveDocument is IGraphicalRunbookViewModel runbook)
        {
            runbook.AddSetVariableActivity(Name);
        }
    }

    private async Task OnDeleteAsync()
    {
        // The service reports failures as a returned error collection, and those errors are shown
        // to the user.
        var errors = await _variableService.DeleteAsync(Variable);

        ShowErrorsIfAny(errors);
    }

    private async Task OnDownloadAsync()
    {
        // Nothing is downloaded unless the user confirms in the dialog.
        if (!_dialogService.ConfirmDeleteAutomationVariable(Variable.Name))
        {
            return;
        }

        var errors = await _variableService.DownloadAsync(Variable);

        ShowErrorsIfAny(errors);
    }

    private void OnUpdate()
    {
        // Opens the add-or-update dialog in edit mode for this variable.
        var viewModel = new AddOrUpdateAutomationVariableViewModel(Variable, _variableService, MessageService);

        _dialogService.ShowDialog(viewModel);
    }

    private async Task OnUploadAsync()
    {
        // Sends the local variable to the service, which creates or updates it.
        var errors = await _variableService.CreateOrUpdateAsync(Variable);

        ShowErrorsIfAny(errors);
    }
}
