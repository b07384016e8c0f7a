/*
 * Ties a comparison condition model to a left operand editor, an operator list filtered by the
 * left operand's type and a right operand editor. When the left data source changes, the model's
 * right operand is cleared and its operator reset to EqualTo. The operator list is then rebuilt
 * and a new right operand editor is created for the new left side. Operator and right operand
 * changes go straight into the model, and validation is delegated to the containing group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class ComparisonConditionViewModel
    : ConditionViewModel, IComparisonConditionViewModel
{
    private readonly IGraphicalConditionViewModelFactory _viewModelFactory;
    private readonly SerialDisposable _conditionOperatorSelector;
    private readonly SerialDisposable _rightOperandCleanup;
    private readonly SourceList<ConditionOperator> _operators;
    private readonly CompositeDisposable _cleanUp;

    private IDataSourceViewModel _left;

    private ConditionOperator _conditionOperator;

    private IDataSourceViewModel _right;

    public ComparisonConditionViewModel(
        IConditionGroupViewModel containingGroup,
        GraphicalComparisonCondition condition,
        IGraphicalConditionViewModelFactory viewModelFactory)
        : base(containingGroup, condition)
    {
        _conditionOperatorSelector = new SerialDisposable();
        _rightOperandCleanup = new SerialDisposable();
        _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        EnsureThat.Ensure.Any.IsNotNull(condition, nameof(condition));

        // The left operand must exist before the operator list is built, because
        // GetConditionOperators reads LeftOperand.DataSource.TypeName.
        LeftOperand = viewModelFactory.CreateLeftOperandViewModel(condition);
        InitRightOperand();

        _operators = new SourceList<ConditionOperator>();
        _operators.AddRange(GetConditionOperators());

        // Each change set updates the bound collection on the main thread scheduler and then
        // re-reads Model.Operator. After a rebuild the selection is restored from the model, which
        // OnLeftOperandDataSourceChanged sets to EqualTo beforehand.
        var operatorsSubscription = _operators.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out var operators)
            .Do(_ => ConditionOperator = Model.Operator)
            .Subscribe();

        Operators = operators;

        // Skip(1) keeps the initial left data source from counting as a change, so the model's
        // existing right operand and operator survive construction.
        this.WhenAnyValue(x => x.LeftOperand.DataSource)
            .Skip(1)
            .Subscribe(OnLeftOperandDataSourceChanged);

        //propagate changes back to the model
        this.WhenAnyValue(x => x.ConditionOperator)
            .Skip(1)
            .BindTo(condition, x => x.Operator);

        // Disposal covers the operator binding, the source list, the left editor and, through the
        // serial disposables, the current right editor and its subscriptions.
        _cleanUp = new CompositeDisposable(
            operatorsSubscription,
            _operators,
            LeftOperand,
            _rightOperandCleanup,
            _conditionOperatorSelector);
    }

    public new GraphicalComparisonCondition Model => (GraphicalComparisonCondition)base.Model;

    public ReadOnlyObservableCollection<ConditionOperator> Operators { get; }

    public IDataSourceViewModel LeftOperand
    {
        get => _left;
        private set => this.RaiseAndSetIfChanged(ref _left, value);
    }

    public ConditionOperator ConditionOperator
    {
        get => _conditionOperator;
        set => this.RaiseAndSetIfChanged(ref _conditionOperator, value);
    }

    public IDataSourceViewModel RightOperand
    {
        get => _right;
        private set => this.RaiseAndSetIfChanged(ref _right, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    public ValidationResult Validate()
    {
        // assume we're not the root condition so bubble up
        ValidationResult = Group?.Validate() ?? new ValidationResult();
        return ValidationResult;
    }

    private IEnumerable<ConditionOperator> GetConditionOperators()
    {
        var dataSourceType = TypeHelper.GetUnderlyingTypeFromName(LeftOperand.DataSource.TypeName);
        return Enum.GetValues<ConditionOperator>().GetSupportedTypes(dataSourceType);
    }

    private void InitRightOperand()
    {
        // The editor is built from the model, so it reflects whatever Model.RightOperand holds at
        // this point.
        var rightOperandEditor = _viewModelFactory.CreateRightOperandViewModel(Model);

        RightOperand = rightOperandEditor;
        // Replacing the serial disposable disposes the previous right editor. Every DataSource
        // value of the new editor, including its first, is written to Model.RightOperand and
        // triggers Validate.
        _rightOperandCleanup.Disposable = new CompositeDisposable(
            rightOperandEditor,
            rightOperandEditor.WhenAnyValue(x => x.DataSource)
                .BindTo(Model, x => x.RightOperand),

            rightOperandEditor.WhenAnyValue(x => x.DataSource)
                .Subscribe(_ => Validate())
        );
    }

    private void OnLeftOperandDataSourceChanged(IDataSource dataSource)
    {
        ConditionOperator = ConditionOperator.EqualTo;
        Model.LeftOperand = dataSource;
        // The right operand is cleared before InitRightOperand so the new editor starts empty
        // instead of holding a value typed for the old left side.
        Model.RightOperand = NullDataSource.Instance;
        Model.Operator = ConditionOperator.EqualTo;

        // this triggers the operators to be re-filtered
        _operators.Edit(updater =>
        {
            var operators = GetConditionOperators();
            updater.Clear();
            updater.AddRange(operators);
        });

        InitRightOperand();
    }
}
