/*
 * Contract for one activity parameter in the editor: its identity, description, hint and type, the
 * data source types it may use and the one chosen, and an optional data-source designer.
 */
#nullable enable

using System;
using System.Collections.Generic;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IParameterViewModel : IReactiveObject, IDisposable
{
    public IEnumerable<DataSourceType> DataSources { get; }
    public DataSourceType DataSourceType { get; set; }
    public string Description { get; }
    public IDataSourceViewModel? Designer { get; }
    public string DisplayName { get; }
    public string Hint { get; }
    public string Id { get; }
    public bool IsConfigured { get; }
    public bool IsExpanded { get; set; }
    public bool IsRequired { get; }
    public Type? ParameterType { get; }
    public string? TypeName { get; }

    public void Clear();
}
