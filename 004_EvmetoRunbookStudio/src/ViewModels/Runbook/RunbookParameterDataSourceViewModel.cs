/*
 * Edits a data source that reads its value from one of the runbook's parameters. The choices are a
 * name-sorted snapshot of the parameters taken at construction, so parameters added later do not
 * appear. Choosing a parameter replaces DataSource with a new object that carries that parameter's
 * name and type, and validation runs against whatever DataSource currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;
using RunbookParameter = Evmeto.RunbookStudio.Shared.Models.RunbookParameter;
using RunbookParameterDataSource = Evmeto.RunbookStudio.Shared.Models.RunbookParameterDataSource;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class RunbookParameterDataSourceViewModel : DataSourceViewModelBase<RunbookParameterDataSource>
{
    private readonly List<RunbookParameter> _parameters;
    /// <summary>
    /// Static, so every instance shares one validator.
    /// </summary>
    private static readonly RunbookParameterDataSourceValidator Validator = new();

    public RunbookParameterDataSourceViewModel(RunbookParameterDataSource dataSource, IGraphicalRunbook runbook, 
        IMessageService messageService) : base(dataSource, messageService)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        _parameters = new List<RunbookParameter>(runbook.Parameters.OrderBy(x => x.Name));
        
        // Matching is ordinal and so case-sensitive. If no parameter matches the stored name,
        // SelectedParameter stays null.
        SelectedParameter = _parameters.FirstOrDefault(x => x.Name.Equals(DataSource.ParameterName, StringComparison.Ordinal));

        // Skip(1) drops the value set just above, so opening the view model leaves the existing
        // data source untouched. WhereNotNull ignores a cleared selection rather than writing an
        // empty data source.
        this.WhenAnyValue(x => x.SelectedParameter)
            .Skip(1)
            .WhereNotNull()
            .Select(x => new RunbookParameterDataSource
            {
                ParameterName = x.Name,
                TypeName = x.TypeName
            })
            .BindTo(this, x => x.DataSource);
    }

    public IEnumerable<RunbookParameter> Parameters =>
        _parameters;

    private RunbookParameter _selectedParameter;
    public RunbookParameter SelectedParameter
    {
        get => _selectedParameter;
        set => this.RaiseAndSetIfChanged(ref _selectedParameter, value);
    }

    protected override ValidationResult DoValidate() => Validator.Validate(DataSource);
}
