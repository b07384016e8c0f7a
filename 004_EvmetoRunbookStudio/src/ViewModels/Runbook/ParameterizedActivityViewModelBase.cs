/*
 * Holds an activity's parameter definitions in a cache keyed by Id, and stores their values in the
 * model's Parameters dictionary. A parameter counts as configured exactly when its id has an entry
 * there. SetParameterValue adds or removes entries, and the Try/Get readers return a
 * NullDataSource when an entry is missing. Per-parameter expansion state lives only in this view
 * model. The rename handlers rewrite matching data sources in place before passing the rename on
 * to the base class.
 */
namespace Evmeto.RunbookStudio.ViewModels.Runbook;

using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

/// <summary>
/// Base view model for activities which use parameters.
/// </summary>
public abstract class ParameterizedActivityViewModelBase : LoopableActivityViewModelBase, IParameterizedActivityViewModel
{
    private readonly CompositeDisposable _cleanup;
    /// <summary>
    /// The cache is keyed by Id, so AddParameters replaces any existing entry with the same id
    /// instead of duplicating it.
    /// </summary>
    private readonly SourceCache<Parameter, string> _parameters = new(x => x.Id);
    private string _additionalParameters = string.Empty;
    /// <summary>
    /// Expansion state is kept here rather than in the model. An id with no entry is treated as
    /// collapsed.
    /// </summary>
    private readonly Dictionary<string, bool> _expandedParameters = [];


    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterizedActivityViewModelBase"/> class.
    /// </summary>
    /// <param name="runbook">The runbook view model containing this activity.</param>
    /// <param name="model">The activity model.</param>
    /// <param name="messageService">The application's message service.</param>
    protected ParameterizedActivityViewModelBase(IGraphicalRunbookViewModel runbook, ParameterizedActivity model, IMessageService messageService)
        : base(runbook, model, messageService)
    {
        // The model's values are loaded without raising property-change notifications.
        using (SuppressChangeNotifications())
        {
            AdditionalParameters = Model.CustomParameters;
            ExceptionsToErrors = Model.ExceptionsToErrors;
        }

        // Skip(1) drops the value just loaded from the model, so only later edits are written back
        // to it.
        this.WhenAnyValue(x => x.AdditionalParameters).Skip(1).BindTo(model, x => x.CustomParameters);
        this.WhenAnyValue(x => x.ExceptionsToErrors).Skip(1).BindTo(model, x => x.ExceptionsToErrors);
        Parameters = _parameters.AsObservableCache();

        _cleanup = new CompositeDisposable(_parameters, Parameters);
    }

    /// <inheritdoc />
    protected override void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            _cleanup.Dispose();
        }
    }

    /// <inheritdoc />
    public string AdditionalParameters
    {
        get => _additionalParameters;
        set => this.RaiseAndSetIfChanged(ref _additionalParameters, value);
    }

    /// <inheritdoc />
    public IDataSource GetParameterValue(string id)
    {
        // Never returns null: when the id has no value, the result is the NullDataSource produced
        // by TryGetParameterValue.
        TryGetParameterValue(id, out var dataSource);
        return dataSource;
    }

    /// <inheritdoc />
    public bool IsConfigured(string id) => Model.Parameters.ContainsKey(id);

    /// <inheritdoc />
    public bool IsExpanded(Parameter parameter)
    {
        Ensure.Any.IsNotNull(parameter);
        return _expandedParameters.TryGetValue(parameter.Id, out var isExpanded) && isExpanded;
    }

    /// <inheritdoc />
    public void MarkExpanded(Parameter parameter, bool isExpanded)
    {
        Ensure.Any.IsNotNull(parameter);
        _expandedParameters[parameter.Id] = isExpanded;
    }

    /// <inheritdoc />
    public new ParameterizedActivity Model => (ParameterizedActivity)base.Model;

    /// <inheritdoc />
    public IObservableCache<Parameter, string> Parameters { get; protected set; }

    /// <inheritdoc />
    public void SetParameterValue(string id, IDataSource dataSource)
    {
        // Null or NullDataSource removes the entry, so IsConfigured turns false for that id.
        // MarkChanged runs in both branches.
        if (dataSource == null || dataSource is NullDataSource)
        {
            Model.Parameters.Remove(id);
        }
        else
        {
            Model.Parameters[id] = dataSource;
        }

        MarkChanged();
    }

    /// <inheritdoc />
    public bool TryGetParameterValue(string id, out IDataSource? value)
    {
        // A stored null is treated the same as a missing entry.
        if (Model.Parameters.TryGetValue(id, out IDataSource? storedValue) && storedValue != null)
        {
            value = storedValue;
            return true;
        }

        value = new NullDataSource();
        return false;
    }

    #region Data linking operations

    /// <inheritdoc />
    public override void RunbookParameterNameChanged(string oldName, string newName)
    {
        Ensure.Any.IsNotNull(oldName);
        Ensure.Any.IsNotNull(newName);

        // Only values of type RunbookParameterDataSource whose ParameterName equals oldName are
        // renamed, with a null name treated as empty. The data source object is changed in place.
        foreach (var parameter in Parameters.Items)
        {
            if (TryGetParameterValue(parameter.Id, out IDataSource dataSource))
            {
                if (dataSource is RunbookParameterDataSource parameterDataSource)
                {
                    if ((parameterDataSource.ParameterName ?? string.Empty).Equals(oldName, StringComparison.CurrentCulture))
                    {
                        parameterDataSource.ParameterName = newName;
                    }
                }
            }
        }

        base.RunbookParameterNameChanged(oldName, newName);
    }

    /// <inheritdoc />
    public override void ActivityNameChanged(string? oldName, string? newName)
    {
        // Null becomes empty, so sources whose ActivityName is null match an old name of null.
        // Such a source is then given newName.
        oldName ??= string.Empty;

        foreach (var parameter in Parameters.Items)
        {
            if (TryGetParameterValue(parameter.Id, out IDataSource dataSource))
            {
                if (dataSource is ActivityOutputDataSource outputDataSource)
                {
                    if ((outputDataSource.ActivityName ?? string.Empty).Equals(oldName, StringComparison.CurrentCulture))
                    {
                        outputDataSource.ActivityName = newName!;
                    }
                }
            }
        }

        base.ActivityNameChanged(oldName, newName ?? string.Empty);
    }

    #endregion

    /// <summary>
    /// Adds the specified parameter or updates it if it already exists.
    /// </summary>
    protected void AddParameters(IEnumerable<Parameter> parameters) => _parameters.AddOrUpdate(parameters);
}
