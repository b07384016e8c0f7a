/*
 * Contract shared by runbook documents: the runbook name, description and type, logging switches,
 * flags for supported features, and the linked automation asset, plus commands to test and upload
 * a draft.
 */
#nullable enable
using System.Reactive;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IRunbookViewModel : IDocumentViewModel, IHasTaskScreen
{
    string? Description { get; set; }
    bool IsCheckpointSupported { get; }
    bool IsExceptionHandlingSupported { get; }
    bool IsPanning { get; set; }
    LogActivityTrace LogActivityTrace { get; set; }
    bool LogProgress { get; set; }
    bool LogVerbose { get; set; }
    IRunbook Runbook { get; }
    AutomationRunbook? RunbookAsset { get; set; }
    string? RunbookName { get; set; }
    AutomationRunbookType RunbookType { get; }
    ReactiveCommand<Unit, Unit> TestDraft { get; }
    /// <summary>
    /// UploadDraft yields a bool, unlike TestDraft, so the caller gets a result back from each
    /// upload.
    /// </summary>
    ReactiveCommand<Unit, bool> UploadDraft { get; }

    void AddNewActivity(Activity activity);
    void ForceValidation();
}
