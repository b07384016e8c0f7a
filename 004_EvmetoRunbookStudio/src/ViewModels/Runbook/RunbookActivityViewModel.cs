/*
 * Takes its icon and tooltip from the runbook view model it is given and fills its parameters from
 * the activity type. It builds its task screen through the view model factory and disposes
 * Parameters only on explicit disposal.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// View model for an activity that invokes another runbook.
/// </summary>
public sealed class RunbookActivityViewModel : ParameterizedActivityViewModelBase, IRunbookActivityViewModel
{
    private readonly IViewModelFactory _viewModelFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookActivityViewModel"/> class.
    /// </summary>
    public RunbookActivityViewModel(
        IGraphicalRunbookViewModel runbook,
        InvokeRunbookActivity model,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(runbook, model, messageService)
    {
        _ = Ensure.Any.IsNotNull(runbook);
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

        Icon = runbook.GetIconUrl(this);
        IconToolTip = runbook.RunbookName;

        AddParameters(Model.ActivityType.Parameters);
    }

    public override string Name => Model.ActivityType.CommandName;

    public new InvokeRunbookActivity Model => (InvokeRunbookActivity)base.Model;

    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return _viewModelFactory.CreateTaskViewModel(this);
    }

    public override LinkType GetDefaultLinkType()
    {
        // An invoked runbook with no declared output types links by Sequence by default; one or
        // more output types give Pipeline.
        return Model.ActivityType.OutputTypes.Count == 0
            ? LinkType.Sequence
            : LinkType.Pipeline;
    }

    protected override void Dispose(bool isDisposing)
    {
        // Parameters is disposed only when isDisposing is true, before the base class cleans up.
        if (isDisposing)
        {
            Parameters.Dispose();
        }

        base.Dispose(isDisposing);
    }
}
