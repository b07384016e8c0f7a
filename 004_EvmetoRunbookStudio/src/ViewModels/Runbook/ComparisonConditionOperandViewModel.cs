/*
 * Edits one operand of a comparison condition by holding its data source, the chosen data source
 * type and a type-specific editor built by the factory. The editor's data source, description and
 * validation result flow back here through bindings kept in a SerialDisposable. Replacing the
 * editor therefore disposes the previous editor together with its bindings. Any later change of
 * DataSourceType creates a new data source of that type and then a new editor for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class ComparisonConditionOperandViewModel
    : ReactiveObject, IDataSourceViewModel
{
    /// <summary>
    /// One validator instance is shared by every operand and validates this view model itself.
    /// </summary>
    private static readonly DataSourceViewModelValidator Validator = new();

    private readonly IDataSourceViewModelFactory _viewModelFactory;

    private IDataSourceViewModel _dataSourceEditor;

    private DataSourceType _dataSourceType;

    private Type _dataType;

    private bool _expanded;

    private IDataSource _dataSource;

    /// <summary>
    /// Assigning a new value disposes the previous one, so only the current editor and its bindings
    /// stay alive; Dispose releases those.
    /// </summary>
    private readonly SerialDisposable _cleanUp = new();

    private string _description = string.Empty;

    private ValidationResult _validationResult = new();

    public ComparisonConditionOperandViewModel(
        IDataSource dataSource,
        IDataSourceViewModelFactory viewModelFactory)
    {
        _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        DataSource = EnsureThat.Ensure.Any.IsNotNull(dataSource, nameof(dataSource));
        DataSourceTypes = _viewModelFactory.GetDataSources().ToList();
        DataSourceType = dataSource.GetTypeCode();
        DataType = typeof(object);

        // Skip(1) ignores the type taken from the constructor's data source, so the given
        // DataSource is kept rather than replaced by a fresh one.
        this.WhenAnyValue(x => x.DataSourceType)
            .Skip(1)
            .Subscribe(OnDataSourceTypeChanged);

        //ensure the editor is initialised
        InitDataSourceEditor();
    }

    public IDataSourceViewModel DataSourceEditor
    {
        get => _dataSourceEditor;
        set => this.RaiseAndSetIfChanged(ref _dataSourceEditor, value);
    }

    public DataSourceType DataSourceType
    {
        get => _dataSourceType;
        set => this.RaiseAndSetIfChanged(ref _dataSourceType, value);
    }

    public IEnumerable<DataSourceType> DataSourceTypes { get; }

    public Type DataType
    {
        get => _dataType;
        set => this.RaiseAndSetIfChanged(ref _dataType, value);
    }

    public bool IsExpanded
    {
        get => _expanded;
        set => this.RaiseAndSetIfChanged(ref _expanded, value);
    }

    public IDataSource DataSource
    {
        get => _dataSource;
        set => this.RaiseAndSetIfChanged(ref _dataSource, value);
    }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    public ValidationResult ValidationResult
    {
        get => _validationResult;
        set => this.RaiseAndSetIfChanged(ref _validationResult, value);
    }

    private void InitDataSourceEditor()
    {
        var editor = _viewModelFactory.CreateDataSourceViewModel(DataSource);
        DataSourceEditor = editor;
        // The editor's initial DataSource is skipped so the one already held is not overwritten,
        // while Description and validation also take the editor's first values, so both are filled
        // at once.
        _cleanUp.Disposable = new CompositeDisposable(
            editor,
            //propagate changes back to the view model
            editor.WhenAnyValue(x => x.DataSource)
                .Skip(1)
                .BindTo(this, x => x.DataSource),
            editor.WhenAnyValue(x => x.Description)
                .BindTo(this, x => x.Description),
            editor.WhenAnyValue(x => x.DataSource)
                .Select(_ => Validator.Validate(this))
                .BindTo(this, x => x.ValidationResult)
        );
    }

    private void OnDataSourceTypeChanged(DataSourceType dataSourceType)
    {
        // DataSource must be replaced first because the factory builds the new editor from the
        // current DataSource.
        DataSource = CreateDataSource(dataSourceType);
        InitDataSourceEditor();
    }

    private IDataSource CreateDataSource(DataSourceType dataSourceType)
    {
        //there's no practical value in referencing an output within a comparison condition
        if (dataSourceType == DataSourceType.ActivityOutput)
        {
            // Activity outputs are turned into a constant of DataType's default value; with the
            // constructor's DataType of object, TypeName is "System.Object".
            return new ConstantValueDataSource(DataType.GetDefaultValue())
            {
                TypeName = DataType.FullName
            };
        }

        return dataSourceType.CreateDataSource();
    }
}
