/*
 * Its name is always "Junction", its task screen comes from the view model factory, and its
 * default link type follows its incoming links.
 */
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// View model for a junction activity.
/// </summary>
public class JunctionActivityViewModel : ActivityViewModelBase
{
    private readonly IViewModelFactory _viewModelFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="JunctionActivityViewModel"/> class.
    /// </summary>
    public JunctionActivityViewModel(
        IGraphicalRunbookViewModel runbook,
        JunctionActivity model,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(runbook, model, messageService)
    {
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
    }

    public new JunctionActivity Model => (JunctionActivity)base.Model;

    public override string Name => "Junction";

    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return _viewModelFactory.CreateTaskViewModel(this);
    }

    public override LinkType GetDefaultLinkType()
    {
        // Any incoming pipeline link makes the default Pipeline; otherwise, including when there
        // are no incoming links at all, it is Sequence.
        return GetIncomingLinks().Any(link => link.LinkType == LinkType.Pipeline)
            ? LinkType.Pipeline
            : LinkType.Sequence;
    }
}
