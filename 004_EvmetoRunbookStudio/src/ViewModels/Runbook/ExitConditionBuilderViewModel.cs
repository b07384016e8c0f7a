/*
 * Runs a dialog for building an activity's exit condition as a tree of groups and comparisons.
 * Editing works on the result of DeepCopy().MakeGroup() rather than the condition passed in. That
 * object is only handed back through Value when SaveAndClose runs. The root condition view model
 * reports validation, which is mirrored here to enable saving and to show the first error. Nested
 * factories build each comparison's operand view models. The right operand's choices depend on the
 * left operand's type.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using FluentValidation.Results;	
using System.Reactive.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class ExitConditionBuilderViewModel : ReactiveObject, IDialogViewModel<IGraphicalCondition>
{
    private readonly ObservableAsPropertyHelper<string> _errorMessage;
    private readonly IGraphicalCondition _condition;
    private IConditionViewModel _retryCondition;
    /// <summary>
    /// An empty FluentValidation result has no errors, so IsValid is true until the root condition
    /// view model reports otherwise.
    /// </summary>
    private ValidationResult _result = new();
    private bool? _dialogResult;

    /// <summary>
    /// Stays None unless SaveAndClose runs, so a caller can tell a saved condition from a dialog
    /// closed without saving.
    /// </summary>
    public Optional<IGraphicalCondition> Value { get; private set; } = Optional<IGraphicalCondition>.None;

    public ExitConditionBuilderViewModel(IActivityViewModel activity, IGraphicalCondition condition, IMessageService messageService, IViewModelFactory viewModelFactory)
    {
        _condition = EnsureArg.IsNotNull(condition).DeepCopy().MakeGroup();
        EnsureArg.IsNotNull(messageService);
        EnsureArg.IsNotNull(activity);
        EnsureArg.IsNotNull(viewModelFactory);

        var factory = new ConditionFactory(activity.Model, viewModelFactory);
        RetryCondition = viewModelFactory.CreateConditionViewModel(_condition, factory);

        // Save is enabled only while the current result is valid. Each new ValidationResult object
        // replaces the old one, so WhenAnyValue sees every change.
        IObservable<bool> canExecute = this.WhenAnyValue(x => x.ValidationResult.IsValid);

        SaveAndClose = ReactiveCommand.Create(OnSave, canExecute);

        // Exceptions raised while saving are routed to the message service.
        SaveAndClose.ThrownExceptions.Subscribe(messageService.ShowError);

        // The root condition view model's validation is the single source for both canExecute and
        // ErrorMessage. It is copied here on the main thread.
        this.WhenAnyValue(x => x.RetryCondition.ValidationResult)
            .ObserveOnMainThread()
            .BindTo(this, x => x.ValidationResult);

        // Only the first error's message is shown. A result with no errors gives the empty string,
        // which is also the initial value.
        _errorMessage = this.WhenAnyValue(x => x.ValidationResult)
            .WhereNotNull()
            .Select(validationResult => validationResult.Errors.FirstOrDefault()?.ErrorMessage ?? string.Empty)
            .ToProperty(this, x => x.ErrorMessage, string.Empty, scheduler: RxSchedulers.MainThreadScheduler);
    }

    public string ErrorMessage => _errorMessage.Value;

    public IConditionViewModel RetryCondition
    {
        get => _retryCondition;
        set => this.RaiseAndSetIfChanged(ref _retryCondition, value);
    }

    public ReactiveCommand<Unit, Unit> SaveAndClose { get; }

    public ValidationResult ValidationResult
    {
        get => _result;
        set => this.RaiseAndSetIfChanged(ref _result, value);
    }

    public bool? DialogResult
    {
        get => _dialogResult;
        set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
    }

    public void Dispose()
    {
        // Disposes the root condition view model created in the constructor.
        RetryCondition.Dispose();
    }

    private void OnSave()
    {
        // Publishes the edited working condition and sets DialogResult to true, raising a change a
        // view can react to.
        Value = Optional<IGraphicalCondition>.Create(_condition);
        DialogResult = true;
    }

    /// <summary>
    /// This factory is passed into each condition view model, so nested groups and comparisons are
    /// built the same way. Each comparison's operands get their own data source factories.
    /// </summary>
    private class ConditionFactory : IGraphicalConditionViewModelFactory
    {
        private readonly Activity _activity;
        private readonly IViewModelFactory _viewModelFactory;

        public ConditionFactory(Activity activity, IViewModelFactory viewModelFactory)
        {
            _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory);
            _activity = EnsureArg.IsNotNull(activity);
        }

        public IConditionViewModel CreateConditionViewModel(IConditionGroupViewModel containingGroup, IGraphicalCondition condition)
        {
            // Only comparisons and groups are supported. Any other condition type throws
            // ArgumentOutOfRangeException.
            return condition switch
                   {
                       GraphicalComparisonCondition comparison => new ComparisonConditionViewModel(containingGroup, comparison, this),
                       GraphicalConditionGroup group           => new ConditionGroupViewModel(containingGroup, group, this),
                       _                                       => throw new ArgumentOutOfRangeException(nameof(condition))
                   };
        }

        public IDataSourceViewModel CreateLeftOperandViewModel(GraphicalComparisonCondition condition)
        {
            ArgumentNullException.ThrowIfNull(condition);

            // A missing left operand is shown as a null data source instead of failing.
            var dataSource = condition.LeftOperand ?? new NullDataSource();
            var factory = new LeftOperandFactory(_activity, _viewModelFactory);
            return _viewModelFactory.ComparisonConditionOperandViewModel(dataSource, factory);
        }

        public IDataSourceViewModel CreateRightOperandViewModel(GraphicalComparisonCondition condition)
        {
            ArgumentNullException.ThrowIfNull(condition);

            var dataSource = condition.RightOperand ?? NullDataSource.Instance;
            // The right factory receives the left operand, or the null data source when there is
            // none, so its offered sources follow the left side's type.
            var factory = new RightOperandFactory(_activity, condition.LeftOperand ?? NullDataSource.Instance, _viewModelFactory);
            return _viewModelFactory.ComparisonConditionOperandViewModel(dataSource, factory);
        }
    }

    /// <summary>
    /// Left operands can only come from activity output or retry data.
    /// </summary>
    private class LeftOperandFactory : IDataSourceViewModelFactory
    {
        private readonly Activity _activity;
        private readonly IViewModelFactory _viewModelFactory;

        public LeftOperandFactory(Activity activity, IViewModelFactory viewModelFactory)
        {
            _activity = EnsureArg.IsNotNull(activity);
            _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory);
        }

        public IEnumerable<DataSourceType> GetDataSources()
        {
            yield return DataSourceType.ActivityOutput;
            yield return DataSourceType.RetryData;
        }

        public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
        {
            // Any other source, including a null data source, gets the null data source view
            // model.
            return dataSource switch
                   {
                       // The output of this activity, listed first, or of one before it.
                       ActivityOutputDataSource activityOutput =>
                           _viewModelFactory.ActivityOutputDataSourceViewModel(activityOutput, _activity, _activity.FindAncestors().StartWith(_activity)),
                       RetryDataDataSource retryData => _viewModelFactory.RetryDataDataSourceViewModel(retryData),
                       _ => _viewModelFactory.NullDataSourceViewModel()
                   };
        }
    }

    /// <summary>
    /// Offers right operand sources suited to the type of the left operand, which is resolved once
    /// at construction.
    /// </summary>
    private class RightOperandFactory : IDataSourceViewModelFactory
    {
        private readonly Activity _activity;
        private readonly Type _dataType;
        private readonly IViewModelFactory _viewModelFactory;

        public RightOperandFactory(Activity activity, IDataSource leftOperand, IViewModelFactory viewModelFactory)
        {
            ArgumentNullException.ThrowIfNull(activity);
            ArgumentNullException.ThrowIfNull(leftOperand);
            ArgumentNullException.ThrowIfNull(viewModelFactory);

            _activity = activity;
            _viewModelFactory = viewModelFactory;

            var dataType = leftOperand.TypeName;
            // If the name resolves to no type, object is used. That keeps the null constant on
            // offer and leaves out the empty-string choice.
            _dataType = TypeHelper.GetUnderlyingTypeFromName(dataType) ?? typeof(object);
        }

        /// <summary>
        /// Example: for a left operand of type int, the list is ActivityOutput, RetryData,
        /// ConstantValue only if int supports constants, RunbookParameter if the runbook has any
        /// parameters, then PowerShellExpression and VariableAsset. No empty-string or null
        /// constant is offered, since int is not string and is a value type.
        /// </summary>
        public IEnumerable<DataSourceType> GetDataSources()
        {
            yield return DataSourceType.ActivityOutput;
            yield return DataSourceType.RetryData;

            if (_dataType.IsConstantValueDataSourceSupported())
            {
                yield return DataSourceType.ConstantValue;
            }

            if (_dataType == typeof(string))
            {
                yield return DataSourceType.EmptyStringConstantValue;
            }

            if (!_dataType.IsValueType)
            {
                yield return DataSourceType.NullConstantValue;
            }

            if (_activity.Runbook.Parameters.Any())
            {
                yield return DataSourceType.RunbookParameter;
            }

            yield return DataSourceType.PowerShellExpression;
            yield return DataSourceType.VariableAsset;
        }

        public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
        {
            switch (dataSource)
            {
                case ActivityOutputDataSource activityOutput:
                    // Unlike the left side, only the activity's ancestors are offered, not the
                    // activity itself.
                    var allActivities = _activity.FindAncestors();
                    return _viewModelFactory.ActivityOutputDataSourceViewModel(activityOutput, _activity, allActivities);

                case VariableAssetDataSource variable:
                    return _viewModelFactory.AutomationVariableDataSourceViewModel(variable);

                case RunbookParameterDataSource parameter:
                    IGraphicalRunbook runbook = _activity.Runbook;
                    return _viewModelFactory.RunbookParameterDataSourceViewModel(parameter, runbook);

                case ConstantValueDataSource constantValue:
                {
                    // A new constant starts at the default value of the left operand's type, and
                    // its type name is set to match the left operand.
                    if (constantValue.Value is null)
                    {
                        constantValue.Value = _dataType.GetDefaultValue();
                    }

                    constantValue.TypeName = _dataType.FullName;
                    // An empty array is passed, so no list of allowed values is given.
                    return _viewModelFactory.ConstantValueDataSourceViewModel(constantValue, Array.Empty<string>());
                }

                case PowerShellExpressionDataSource powerShellExpression:
                    return _viewModelFactory.PowerShellExpressionDataSourceViewModel(powerShellExpression, _activity);

                case EmptyStringConstantValueDataSource emptyString:
                    return _viewModelFactory.EmptyStringConstantValueDataSourceViewModel();

                case NullConstantValueDataSource nullConstantValue:
                    return _viewModelFactory.NullConstantValueDataSourceViewModel();

                default:
                    // Anything not matched above falls back to the null data source view model.
                    return _viewModelFactory.NullDataSourceViewModel();
            }
        }
    }
}
