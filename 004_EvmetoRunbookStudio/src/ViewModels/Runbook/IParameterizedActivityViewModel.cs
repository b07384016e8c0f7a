/*
 * Adds named parameters to a loopable activity: a cache of Parameter keyed by string, values
 * stored as IDataSource for each parameter id, expansion state for each parameter, and an optional
 * string of additional parameters.
 */
#nullable enable

using DynamicData;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IParameterizedActivityViewModel : ILoopableActivityViewModel
{
    string? AdditionalParameters { get; set; }
    ParameterizedActivity Model { get; }
    IObservableCache<Parameter, string> Parameters { get; }
    IDataSource? GetParameterValue(string id);
    bool IsConfigured(string id);
    bool IsExpanded(Parameter parameter);
    void MarkExpanded(Parameter parameter, bool isExpanded);
    void SetParameterValue(string id, IDataSource dataSource);
    bool TryGetParameterValue(string id, out IDataSource? value);
}
