/*
 * Wraps a command activity for the runbook designer and keeps its chosen parameter set and a live
 * cache of that set's parameters in step with the command definition from the discovery service.
 * Any later change to ParameterSet is written to the model and invokes the inherited Refresh
 * command. DoRefresh fetches the command again and overwrites the model's parameter sets and
 * output types. It then resolves the selected set, falling back to the command's default, and
 * refills the cache without common parameters. Finally it removes model parameter values whose
 * keys are no longer in the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class CommandActivityViewModel : ParameterizedActivityViewModelBase, ICommandActivityViewModel
{
    private readonly SourceCache<Parameter, string> _parameters;

    private readonly CompositeDisposable _cleanUp;

    private readonly IDiscoveryService _discoveryService;

    private readonly IViewModelFactory _viewModelFactory;

    private string _parameterSet = string.Empty;

    public CommandActivityViewModel(
        IGraphicalRunbookViewModel runbook,
        CommandActivity activity,
        IDiscoveryService discoveryService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
    : base(runbook, activity, messageService)
    {
        EnsureThat.Ensure.Any.IsNotNull(runbook, nameof(runbook));
        EnsureThat.Ensure.Any.IsNotNull(activity, nameof(activity));
        _discoveryService = EnsureThat.Ensure.Any.IsNotNull(discoveryService);
        _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);

        Icon = runbook.GetIconUrl(this);
        IconToolTip = activity.ActivityType.ModuleName;

        // Keyed by parameter Id, so two parameters with the same Id leave one entry, the last one
        // added; Parameters is the read-only view the UI binds to.
        _parameters = new SourceCache<Parameter, string>(x => x.Id);
        Parameters = _parameters.AsObservableCache();

        // Skip(1) drops the value WhenAnyValue emits on subscription, the initial empty string, so
        // only later selections reach the model and trigger Refresh.
        this.WhenAnyValue(x => x.ParameterSet)
            .Skip(1)
            .Do(x => Model.ParameterSet = x)
            .Select(_ => Unit.Default)
            .InvokeCommand(this, x => x.Refresh);

        // Disposing _cleanUp releases both the cache and its read-only view.
        _cleanUp = new CompositeDisposable(_parameters, Parameters);
    }

    public new CommandActivity Model => (CommandActivity)base.Model;

    public string ModuleName => Model.ActivityType.ModuleName;

    public override string Name => Model.ActivityType.CommandName;

    public IEnumerable<ParameterSet> ParameterSets => Model.ActivityType.ParameterSets;

    public string ParameterSet
    {
        get => _parameterSet;
        set => this.RaiseAndSetIfChanged(ref _parameterSet, value);
    }

    public override void AddToFavorites()
    {
        _discoveryService.Favorites.Add(
            Model.ActivityType.ModuleName,
            Model.ActivityType.CommandName);
    }

    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return _viewModelFactory.CreateTaskViewModel(this);
    }

    public override LinkType GetDefaultLinkType()
    {
        // A command declaring at least one output type links by pipeline; one with an empty
        // OutputTypes list links in sequence.
        return Model.ActivityType.OutputTypes.Any()
            ? LinkType.Pipeline
            : LinkType.Sequence;
    }

    public override async Task<Unit> DoRefresh()
    {
        using var _ = ActivateBusyOverlay($"Discovering {Name}");
        var retrievedCommand = await _discoveryService.GetCommandAsync(
            ModuleName,
            Name);

        // The model is updated with the fresh definition before the lookup below, so the stored
        // set name is matched against current sets.
        Model.ActivityType.ParameterSets = retrievedCommand.ParameterSets;
        Model.ActivityType.OutputTypes = retrievedCommand.OutputTypes;

        // Suppressing notifications for the rest of the method keeps the ParameterSet assignments
        // below from reaching the constructor's pipeline and invoking Refresh again.
        using var innerSuppress = SuppressChangeNotifications();
        ParameterSet = Model.ParameterSet;
        ParameterSet? parameterSet = null;

        // Matching ignores case, so a stored "byname" selects a set named "ByName"; an empty name
        // or no match leaves parameterSet null.
        if (ParameterSet.IsNotNullOrEmpty())
        {
            parameterSet = Model.ActivityType.ParameterSets.FirstOrDefault(x =>
                x.Name.Equals(ParameterSet, StringComparison.OrdinalIgnoreCase));
        }

        if (parameterSet is null)
        {
            // Both the view-model property and the model get the default set's name, so they agree
            // after a fallback.
            parameterSet = retrievedCommand.GetDefaultParameterSet();
            ParameterSet = parameterSet.Name;
            Model.ParameterSet = ParameterSet;
        }

        var parameters = parameterSet.Parameters.Where(x => !x.IsCommonParameter());
        // Clear and AddOrUpdate run inside one Edit, so subscribers see a single change set
        // instead of an empty cache followed by a full one.
        _parameters.Edit(cache =>
        {
            cache.Clear();
            cache.AddOrUpdate(parameters);

            //remove stale parameters from the model
            if (Model.Parameters.RemoveAll(value => !cache.Lookup(value.Key).HasValue) != 0)
            {
                MarkChanged();
            }
        });

        return Unit.Default;
    }

    protected override void Dispose(bool isDisposing)
    {
        // Owned disposables are released only on explicit disposal, not from a finalizer path.
        if (isDisposing)
        {
            _cleanUp.Dispose();
        }

        base.Dispose(isDisposing);
    }
}
