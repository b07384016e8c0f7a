/*
 * Keeps runbook parameter definitions and their current values, stored as JSON strings in a
 * case-insensitive dictionary, and exposes a sorted list of per-parameter view models for binding.
 * The constructor fills the values first from supplied strings, then from parsed or type defaults,
 * and only afterwards builds the child view models, so each child starts with the stored value.
 * Edits in a child flow back through SetValue, which converts the value to the parameter's
 * declared type, stores it as JSON and raises a change named after the parameter. All
 * subscriptions are released together on dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public abstract class RunbookJobViewModelBase : SaveDialogWindowBase
{
    private readonly SourceCache<RunbookParameterDefinition, string> _parameters;
    private readonly ObservableAsPropertyHelper<int> _parameterCount;
    private readonly CompositeDisposable _cleanup;

    protected RunbookJobViewModelBase(IEnumerable<RunbookParameterDefinition> parameters, IMessageService messageService, IReadOnlyDictionary<string, string>? parameterValues = null) : base(messageService)
    {
        Ensure.Any.IsNotNull(parameters, nameof(parameters));
        Ensure.Any.IsNotNull(messageService, nameof(messageService));

        // Definitions are keyed by Name, so a later definition with the same name replaces an
        // earlier one.
        _parameters = new SourceCache<RunbookParameterDefinition, string>(x => x.Name);
        _parameters.AddOrUpdate(parameters);

        ParameterValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Must run before the pipeline below, because CreateRunbookJobParameterViewModel reads
        // each initial value from ParameterValues.
        InitParameterValues(parameterValues ?? new Dictionary<string, string>());
        AddPropertiesForValidation(_parameters.Keys);

        // Required parameters come first, then parameters sort by name, so a required "Zone"
        // precedes an optional "Alpha". Publish shares one upstream among the subscribers below,
        // and nothing flows until the published stream is connected.
        var parameterViewModels = _parameters
            .Connect()
            .Sort(SortExpressionComparer<RunbookParameterDefinition>.Descending(x => x.IsRequired).ThenByAscending(x => x.Name))
            .Transform(CreateRunbookJobParameterViewModel)
            .AsObservableCache()
            .Connect()
            .Publish();

        var valueSubscription = parameterViewModels
            .WhenAnyPropertyChanged(nameof(RunbookJobParameterViewModel.Value))
            .Subscribe(x => SetValue(x.ParameterName, x.Value));

        // The bound list is updated on the main thread, and DisposeMany disposes child view models
        // when they are removed or when the stream ends.
        var bindingSubscription = parameterViewModels
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out var parameterList)
            .DisposeMany()
            .Subscribe();

        Parameters = parameterList;

        _parameterCount = parameterViewModels
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.ParameterCount, scheduler: RxSchedulers.MainThreadScheduler);

        // Connect is called only after every subscriber above is attached, so none misses the
        // initial set, and its handle is kept so that disposal stops the shared stream.
        _cleanup = new CompositeDisposable(_parameters, _parameterCount, bindingSubscription, valueSubscription, parameterViewModels.Connect());
    }

    public int ParameterCount => _parameterCount.Value;

    public Dictionary<string, string> ParameterValues { get; }

    public IEnumerable<RunbookJobParameterViewModel> Parameters { get; }

    public void SetValue(string name, object value)
    {
        // Names without a definition are ignored.
        var param = _parameters.Lookup(name).ValueOrDefault();
        if (param is null)
        {
            return;
        }

        var parameterType = TypeHelper.GetUnderlyingTypeFromName(param.TypeName);
        // If conversion yields null, SetJsonValue stores an empty string.
        var jsonValue = value.ChangeTypeTo(parameterType)?.ToJsonValue();
        SetJsonValue(name, jsonValue);
    }

    public void SetValues(IReadOnlyCollection<RunbookJobParameterViewModel> parameters)
    {
        foreach (var p in parameters)
        {
            SetValue(p.ParameterName, p.Value);
        }
    }

    /// <summary>
    /// Returns null for unknown ids and otherwise deserializes the stored JSON string.
    /// </summary>
    public object? GetValueOrDefault(string id)
    {
        if (!ParameterValues.TryGetValue(id, out var jsonValue))
        {
            return null;
        }

        return jsonValue.FromJsonString();
    }

    protected override void Dispose(bool disposing)
    {
        _cleanup.Dispose();
        base.Dispose(disposing);
    }

    private RunbookJobParameterViewModel CreateRunbookJobParameterViewModel(RunbookParameterDefinition parameter)
    {
        // Each child receives the overall validation result narrowed to its own name, which is the
        // same name registered for validation and used when raising change notifications.
        var validationResult = this.WhenAnyValue(x => x.ValidationResult).Select(x => x.ForProperty(parameter.Name));

        var initialValue = GetValueOrDefault(parameter.Name);

        return new RunbookJobParameterViewModel(parameter, validationResult, initialValue);
    }

    private void InitParameterValues(IReadOnlyDictionary<string, string> values)
    {
        // Change notifications are suppressed while the initial values are written.
        using (SuppressChangeNotifications())
        {
            foreach (var p in _parameters.Items)
            {
                // if we supply a value, use it
                if (values.TryGetValue(p.Name, out var suppliedValue))
                {
                    SetJsonValue(p.Name, suppliedValue);
                    continue;
                }

                // otherwise, use the parameter default value and if still null,
                // initialize an empty value using the type default
                var jsonValue = ParseRunbookParameterDefaultValue(p.TypeName, p.DefaultValue);
                if (string.IsNullOrEmpty(jsonValue))
                {
                    // Type.GetType resolves full names such as "System.Int32" but returns null for
                    // "int", so such a parameter gets no entry.
                    var typeDefault = Type.GetType(p.TypeName)?.GetDefaultValue();
                    if (typeDefault is null)
                    {
                        continue;
                    }

                    jsonValue = typeDefault.ToJsonValue();
                }

                SetJsonValue(p.Name, jsonValue);
            }
        }
    }

    private static string? ParseRunbookParameterDefaultValue(string typeName, object? value)
    {
        var valueString = value?.ToString();
        if (string.IsNullOrEmpty(valueString))
        {
            return null;
        }

        // For example, a "System.Boolean" default of "$True" gives "true" and any other text gives
        // "false". A string default of "'abc'" loses its quotes and is then JSON-encoded. An int
        // passes through unchanged, and any other type gives null.
        return typeName.ToLower(CultureInfo.InvariantCulture) switch
        {
            "system.string" or "string" => valueString.Trim('\'').ToJsonValue(),
            "system.int32" or "int" => valueString,
            "system.boolean" or "bool" => "$true".Equals(valueString, StringComparison.OrdinalIgnoreCase) ? "true" : "false",
            _ => null
        };
    }

    private void SetJsonValue(string name, string? value)
    {
        // A null value is stored as an empty string.
        ParameterValues[name] = value ?? string.Empty;
        this.RaisePropertyChanged(name);
    }
}
