/*
 * Backs the dialog that creates a new runbook file: the user picks a type from a fixed table,
 * enters a file name and description, and chooses whether to include a starter comment. The type
 * table drives the file extension, so changing RunbookType rewrites FileName with that type's
 * default extension. On save, CreateRunbook builds a graphical or scripted runbook for the
 * selected type, the serializer writes it under the fixed location, and the document manager opens
 * the written path. Validation only requires a non-empty FileName.
 */
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

/// <summary>
/// One entry in the type picker, pairing a runbook type with its display name, icon, description
/// and the extension given to new files of that type.
/// </summary>
public sealed class RunbookTypeInfo
{
    public BitmapImage Image { get; set; } = null!;

    public string DefaultExtension { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public AutomationRunbookType RunbookType { get; set; } = AutomationRunbookType.GraphPowerShell;
}

public class AddRunbookViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// Static and shared by every dialog instance, since the validator keeps no per-instance state.
    /// </summary>
    private static readonly AddRunbookViewModelValidator Validator = new();

    /// <summary>
    /// Lookup by type built from the same list exposed as RunbookTypes, so each type appears once;
    /// ToDictionary would throw on a duplicate RunbookType.
    /// </summary>
    private readonly IDictionary<AutomationRunbookType, RunbookTypeInfo> _runbookTypes;

    private readonly IRunbookSerializer _runbookSerializer;

    private readonly IDocumentManager _documentManager;

    private readonly IUserOptions _userOptions;

    /// <summary>
    /// May be empty but not null; it is only passed to the comment builder.
    /// </summary>
    private readonly string _author;

    /// <summary>
    /// Directory the new file is written to; must be non-empty because DoSave combines it with the
    /// file name.
    /// </summary>
    private readonly string _location;

    private AutomationRunbookType _runbookType;

    private string _description = string.Empty;

    private string _fileName = string.Empty;

    private string _filePath = string.Empty;

    /// <summary>
    /// Defaults to true, so new runbooks get the starter comment unless the user opts out.
    /// </summary>
    private bool _includeComment = true;

    public AddRunbookViewModel(
        string location,
        string author,
        IRunbookSerializer runbookSerializer,
        IDocumentManager documentManager,
        IMessageService messageService,
        IUserOptions userOptions)
        : base(messageService)
    {
        _author = Ensure.String.IsNotNull(author);
        _location = Ensure.String.IsNotNullOrEmpty(location);
        _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer);
        _documentManager = Ensure.Any.IsNotNull(documentManager);
        _userOptions = Ensure.Any.IsNotNull(userOptions);

        var runbookTypes = new List<RunbookTypeInfo>
        {
            new()
            {
                RunbookType = AutomationRunbookType.GraphPowerShell,
                Name = "Graphical",
                DefaultExtension = ".GraphRunbook",
                Description = CommonStrings.GraphPowerShellRunbookDescription,
                Image = new BitmapImage(new Uri("/Images/GraphPowerShell_32x32.png", UriKind.Relative))
            },
            new()
            {
                RunbookType = AutomationRunbookType.GraphPowerShellWorkflow,
                Name = "Graphical PowerShell Workflow",
                DefaultExtension = ".GraphRunbook",
                Description = CommonStrings.PowerShellRunbookDescription,
                Image = new BitmapImage(new Uri("/Images/GraphPowerShellWorkflow_32x32.png", UriKind.Relative))
            },
            new()
            {
                RunbookType = AutomationRunbookType.PowerShell72,
                Name = "PowerShell",
                DefaultExtension = ".ps1",
                Description = CommonStrings.PowerShellRunbookDescription,
                Image = new BitmapImage(new Uri("/Images/PowerShell_32x32.png", UriKind.Relative))
            },
            new()
            {
                RunbookType = AutomationRunbookType.PowerShell,
                Name = "PowerShell Workflow",
                DefaultExtension = ".ps1",
                Description = CommonStrings.PowerShellWorkflowRunbookDescription,
                Image = new BitmapImage(new Uri("/Images/PowerShellWorkflow_32x32.png", UriKind.Relative))
            },
            new()
            {
                RunbookType = AutomationRunbookType.Python2,
                Name = "Python 2",
                DefaultExtension = ".py",
                Description = CommonStrings.PythonRunbookDescription,
                Image = new BitmapImage(new Uri("/Images/Python2_32x32.png", UriKind.Relative))
            }
        };

        // The constructor then sets the initial type and subscribes to RunbookType; WhenAnyValue
        // emits the current value on subscription, so an empty FileName becomes
        // "Runbook.GraphRunbook" straight away, and every later type change swaps the extension.
        _runbookTypes = runbookTypes.ToDictionary(x => x.RunbookType, x => x);
        RunbookTypes = runbookTypes;

        // Set the initial runbook type
        RunbookType = AutomationRunbookType.GraphPowerShell;

        // If the runbook type changes, reset the extension
        this.WhenAnyValue(x => x.RunbookType)
            .Subscribe(_ => FileName = GetFileNameWithExtension());
    }

    /// <summary>
    /// Gets or sets the description of the runbook.
    /// </summary>
    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    /// <summary>
    /// Gets or sets the filename of the runbook.
    /// </summary>
    public string FileName
    {
        get => _fileName;
        set => this.RaiseAndSetIfChanged(ref _fileName, value);
    }

    /// <summary>
    /// Gets or sets whether a snippet of code on how to get started should be included.
    /// </summary>
    /// <remarks>
    /// This snippet illustrates the basic structure of the runbook, including
    /// the start, end, and basic declarations, and is designed to make it
    /// clearer to users how to get started with the language that they have chosen.
    /// </remarks>
    public bool IncludeComment
    {
        get => _includeComment;
        set => this.RaiseAndSetIfChanged(ref _includeComment, value);
    }

    /// <summary>
    /// Gets the runbook name, which is the filename without its extension.
    /// </summary>
    public string RunbookName
    {
        // Derived on each read from FileName, so it raises no change notification of its own; for
        // "Cleanup.ps1" it returns "Cleanup".
        get => string.IsNullOrEmpty(FileName)
            ? string.Empty
            : Path.GetFileNameWithoutExtension(FileName);
    }

    /// <summary>
    /// Gets or sets the runbook type to import.
    /// </summary>
    public AutomationRunbookType RunbookType
    {
        get => _runbookType;
        set => this.RaiseAndSetIfChanged(ref _runbookType, value);
    }

    /// <summary>
    /// Gets the list of possible runbook types.
    /// </summary>
    public IEnumerable<RunbookTypeInfo> RunbookTypes { get; }

    /// <summary>
    /// Gets the absolute path of the new runbook.
    /// </summary>
    public string FilePath
    {
        get => _filePath;
        private set => this.RaiseAndSetIfChanged(ref _filePath, value);
    }

    /// <inheritdoc/>
    protected override async Task DoSave()
    {
        // The runbook is built first, from the current type, name and comment setting, and only
        // then is the path computed and the file written.
        IRunbook runbook = CreateRunbook();
        runbook.Description = Description;

        // Recomputed here rather than taken from FileName, so the saved file always carries the
        // selected type's extension even if the user typed a different one; FilePath keeps the
        // result for callers.
        string fileNameWithExtension = GetFileNameWithExtension();
        FilePath = Path.Combine(_location, fileNameWithExtension);

        // The document is opened only after serialization completes; if writing throws, the open
        // is skipped.
        await _runbookSerializer.SerializeToFileAsync(runbook, FilePath);
        await _documentManager.OpenRunbookAsync(FilePath);
    }

    /// <inheritdoc/>
    protected override async Task<ValidationResult> DoValidate() =>
        await Validator.ValidateAsync(this);

    /// <summary>
    /// Used for all graphical types; the optional starter text is placed in a single script
    /// activity named README, stroked with the user's configured activity colour.
    /// </summary>
    private IRunbook CreateGraphicalRunbook()
    {
        var runbook = new GraphicalRunbook
        {
            Name = RunbookName,
            RunbookType = RunbookType
        };

        if (IncludeComment)
        {
            var scriptActivity = new WorkflowScriptActivity
            {
                Name = "README",
                Description = "See comments in the code",
                Process = GetComment(),
                StrokeColor = _userOptions.ActivityStrokeColor
            };

            runbook.AddOrUpdate(scriptActivity);
        }

        return runbook;
    }

    private IRunbook CreatePowerShellWorkflowRunbook()
    {
        // The comment, empty when IncludeComment is false, is placed before an empty workflow
        // block named after the runbook, for example "workflow Cleanup {" followed by a blank line
        // and "}".
        var scriptBuilder = new StringBuilder(GetComment());
        scriptBuilder.AppendLine($"workflow {RunbookName} {{")
            .AppendLine()
            .AppendLine("}");

        return new ScriptedRunbook
        {
            Name = RunbookName,
            Script = scriptBuilder.ToString(),
            RunbookType = RunbookType
        };
    }

    private IRunbook CreateRunbook()
    {
        // PowerShell (shown as "PowerShell Workflow") gets a workflow wrapper, PowerShell72 and
        // Python2 get the bare comment as their script, and graphical types go through
        // CreateGraphicalRunbook; any other type throws InvalidRunbookException.
        return RunbookType switch
        {
            AutomationRunbookType.GraphPowerShell => CreateGraphicalRunbook(),
            AutomationRunbookType.GraphPowerShellWorkflow => CreateGraphicalRunbook(),
            AutomationRunbookType.Graph => CreateGraphicalRunbook(),
            AutomationRunbookType.PowerShell72 => CreateScriptedRunbook(),
            AutomationRunbookType.Python2 => CreateScriptedRunbook(),
            AutomationRunbookType.PowerShell => CreatePowerShellWorkflowRunbook(),
            _ => throw new InvalidRunbookException("Unknown runbook type selected")
        };
    }

    /// <summary>
    /// The script body is just the starter comment, or an empty string when IncludeComment is
    /// false.
    /// </summary>
    private IRunbook CreateScriptedRunbook() =>
        new ScriptedRunbook
        {
            Name = RunbookName,
            RunbookType = RunbookType,
            Script = GetComment()
        };

    /// <summary>
    /// The builder receives the description, type and author so the generated header matches the
    /// runbook being created.
    /// </summary>
    private string GetComment() =>
        IncludeComment
            ? new RunbookCommentBuilder
            {
                Description = Description,
                RunbookType = RunbookType,
                Author = _author
            }
            : string.Empty;

    private string GetFileNameWithExtension()
    {
        // A type with no table entry leaves FileName exactly as typed, with no extension change.
        if (!_runbookTypes.TryGetValue(RunbookType, out RunbookTypeInfo? runbookInfo))
        {
            return FileName;
        }

        // Whitespace-only or empty names fall back to "Runbook", giving e.g. "Runbook.ps1" for
        // PowerShell72.
        if (string.IsNullOrWhiteSpace(FileName))
        {
            return "Runbook" + runbookInfo.DefaultExtension;
        }

        // Only the last extension is replaced: "Cleanup.ps1" becomes "Cleanup.GraphRunbook", and
        // "a.b.ps1" becomes "a.b.py" for Python 2.
        return Path.GetFileNameWithoutExtension(FileName) + runbookInfo.DefaultExtension;
    }

    private sealed class AddRunbookViewModelValidator : AbstractValidator<AddRunbookViewModel>
    {
        /// <summary>
        /// Only FileName is checked here; extension correctness is handled by
        /// GetFileNameWithExtension at save time.
        /// </summary>
        public AddRunbookViewModelValidator() =>
            RuleFor(x => x.FileName)
                .NotEmpty()
                .WithMessage("You must specify a file name for your new runbook");
    }
}
