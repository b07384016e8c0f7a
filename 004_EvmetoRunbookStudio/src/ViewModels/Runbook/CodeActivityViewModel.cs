/*
 * Wraps a workflow script activity for the graphical runbook. The constructor copies the model's
 * script, output type name and exception flag into properties, then binds each property back to
 * the model so later edits reach it. The runbook type decides IsPowerShellWorkflow, the name and
 * the icon tooltip. The default link type depends on whether an output type is declared, and the
 * task screen comes from the view model factory.
 */
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class CodeActivityViewModel : LoopableActivityViewModelBase, ICodeActivityViewModel
{
    private readonly IViewModelFactory _viewModelFactory;

    public CodeActivityViewModel(
        IGraphicalRunbookViewModel runbook,
        WorkflowScriptActivity model,
        IMessageService messageService,
        IViewModelFactory viewModelFactory) : base(runbook, model, messageService)
    {
        Ensure.Any.IsNotNull(runbook);
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

        IsPowerShellWorkflow = Runbook.RunbookType == AutomationRunbookType.PowerShellWorkflow;
        Name = IsPowerShellWorkflow ? "PowerShell Workflow Code" : "PowerShell Code";
        Icon = runbook.GetIconUrl(this);
        IconToolTip = Name;

        // Change notifications are suppressed while the initial values are loaded, and null model
        // values become empty strings.
        using (SuppressChangeNotifications())
        {
            ScriptBlock = Model.Process ?? string.Empty;
            OutputTypeName = Model.OutputTypeName ?? string.Empty;
            ExceptionsToErrors = Model.ExceptionsToErrors;
        }

        // Each of the three bindings skips its initial emission, so values just read from the
        // model are not written straight back into it.
        this
            .WhenAnyValue(x => x.ScriptBlock)
            .Skip(1)
            .BindTo(Model, x => x.Process);
        this
            .WhenAnyValue(x => x.ExceptionsToErrors)
            .Skip(1)
            .BindTo(Model, x => x.ExceptionsToErrors);
        this
            .WhenAnyValue(x => x.OutputTypeName)
            .Skip(1)
            .BindTo(Model, x => x.OutputTypeName);
    }

    public new WorkflowScriptActivity Model => (WorkflowScriptActivity)base.Model;

    public override LinkType GetDefaultLinkType()
    {
        // An empty OutputTypeName means the activity declares no output, so a new link defaults to
        // Sequence. Any non-empty type name selects Pipeline.
        bool returnsAnything = !string.IsNullOrEmpty(OutputTypeName);
        return returnsAnything ? LinkType.Pipeline : LinkType.Sequence;
    }

    public override string Name { get; }

    public bool IsPowerShellWorkflow { get; }

    public string OutputTypeName
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public string ScriptBlock
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return _viewModelFactory.CreateTaskViewModel(this);
    }
}
