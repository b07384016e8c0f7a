/*
 * Edits a copy of an activity link's graphical condition in a dialog and hands back the edited
 * condition only when the user saves. The constructor deep-copies the incoming condition into a
 * group, then builds the condition view model tree through the nested ConditionFactory. The tree's
 * ValidationResult is mirrored into this object's ValidationResult, which both enables
 * SaveAndClose and feeds ErrorMessage. OnSave sets Value and then sets DialogResult to true. The
 * left and right operand factories decide which data source kinds each side of a comparison may
 * offer; the right side's choices depend on the left operand's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using DynamicData.Kernel;
using ReactiveUI;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using IGraphicalCondition = Evmeto.RunbookStudio.Shared.Models.IGraphicalCondition;
using NullDataSource = Evmeto.RunbookStudio.Shared.Models.NullDataSource;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// ViewModel for editing <see cref="T:Evmeto.RunbookStudio.Shared.Models.IGraphicalCondition" /> on an
    /// ActivityLink, used as part of the <see cref="T:Evmeto.RunbookStudio.ViewModels.Runbook.ActivityLinkConditionViewModel" />
    /// </summary>
    public sealed class ActivityLinkConditionEditorViewModel :
        ReactiveObject,
        IDialogViewModel<IGraphicalCondition>
    {
        /// <summary>
        /// Backs ErrorMessage: holds the first validation error's message, or an empty string when
        /// there are no errors.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _errorMessage;
        /// <summary>
        /// The working copy. OnSave reads it directly, so the group produced here is what Value
        /// returns; the caller's original condition is never touched.
        /// </summary>
        private readonly GraphicalConditionGroup _condition;

        private IConditionViewModel linkCondition;
        private bool? dialogResult;
        /// <summary>
        /// Starts as None and changes only in OnSave, so a dialog closed without saving leaves
        /// Value empty.
        /// </summary>
        private Optional<IGraphicalCondition> value = Optional<IGraphicalCondition>.None;
        /// <summary>
        /// Starts as an empty, non-null result (IsValid is true), so the canSave observable and the
        /// ErrorMessage pipeline have a value before the condition tree reports one.
        /// </summary>
        private ValidationResult validationResult = new ValidationResult();

        /// <summary>
        /// Gets the condition that was added to the editor
        /// </summary>
        public Optional<IGraphicalCondition> Value
        {
            get => this.value;
            // Raises no change notification; callers are expected to read Value after the dialog
            // closes.
            private set
            {
                this.value = value;
            }
        }

        public ActivityLinkConditionEditorViewModel(
            IActivityLinkViewModel parent,
            IGraphicalCondition condition,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(condition, nameof(condition));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Go deep copies for this because if we need to cancel, we don't want to alter the live version of it
            this._condition = condition.DeepCopy().MakeGroup();

            // One factory instance serves the whole condition tree. It carries the parent link, so
            // that operand editors at any depth can reach the link's activities and runbook.
            var conditionFactory = new ConditionFactory(parent, viewModelFactory);
            this.LinkCondition = viewModelFactory.CreateConditionViewModel(this._condition, conditionFactory);

            // Save is enabled only while the mirrored ValidationResult is valid.
            IObservable<bool> canSave = this.WhenAnyValue(x => x.ValidationResult.IsValid);
            this.SaveAndClose = ReactiveCommand.Create(this.OnSave, canSave);
            // Routes exceptions thrown by OnSave to the message service, so a failed save is shown
            // to the user.
            this.SaveAndClose.ThrownExceptions.Subscribe(messageService.ShowError);

            // Mirrors the tree's validation onto the main thread. This relies on LinkCondition
            // already being set, otherwise the expression would have no source to observe.
            this.WhenAnyValue(x => x.LinkCondition.ValidationResult).ObserveOnMainThread().BindTo(this, x => x.ValidationResult);

            // Maps the current validation result to its first error message. For example, a result
            // with two errors shows only the first; a result with no errors yields an empty
            // string.
            this._errorMessage = this.WhenAnyValue(x => x.ValidationResult)
                .WhereNotNull()
                .Select(validationResult => validationResult.Errors.FirstOrDefault()?.ErrorMessage ?? string.Empty)
                .ToProperty(this, x => x.ErrorMessage, string.Empty, false, RxSchedulers.MainThreadScheduler);
        }

        /// <summary>
        /// Gets or sets an error message for validation failures
        /// </summary>
        public string ErrorMessage => this._errorMessage.Value;

        /// <summary>
        /// Gets or sets the condition
        /// </summary>
        public IConditionViewModel LinkCondition
        {
            get => this.linkCondition;
            set => this.RaiseAndSetIfChanged(ref this.linkCondition, value);
        }

        /// <summary>
        /// Gets a command that saves and closes the dialog
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveAndClose { get; }

        /// <summary>
        /// Validation
        /// </summary>
        public ValidationResult ValidationResult
        {
            get => this.validationResult;
            private set => this.RaiseAndSetIfChanged(ref this.validationResult, value);
        }

        /// <summary>
        /// Gets or sets the result of the dialog
        /// </summary>
        public bool? DialogResult
        {
            get => this.dialogResult;
            set => this.RaiseAndSetIfChanged(ref this.dialogResult, value);
        }

        /// <summary>
        /// Disposes only the condition view model tree built in the constructor.
        /// </summary>
        public void Dispose()
        {
            this.LinkCondition.Dispose();
        }

        private void OnSave()
        {
            // A group left with no child conditions is reported as no condition, the same as
            // cancelling, rather than as an empty group.
            if (this._condition.Conditions.Count == 0)
            {
                this.Value = Optional<IGraphicalCondition>.None;
            }
            else
            {
                this.Value = Optional<IGraphicalCondition>.Create(this._condition);
            }

            // Setting DialogResult is what signals the dialog to close with success.
            this.DialogResult = true;
        }

        /// <summary>
        /// Maps condition models to their view models and builds editors for both operands. It
        /// passes itself into each view model, so nested groups create their children the same way.
        /// </summary>
        private class ConditionFactory : IGraphicalConditionViewModelFactory
        {
            private readonly IActivityLinkViewModel _activityLink;
            private readonly IViewModelFactory _viewModelFactory;

            public ConditionFactory(IActivityLinkViewModel activityLink, IViewModelFactory viewModelFactory)
            {
                this._activityLink = Ensure.Any.IsNotNull(activityLink);
                this._viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
            }

            /// <summary>
            /// Comparison conditions and groups are the only supported kinds. Any other type,
            /// including null (type patterns never match null), throws ArgumentOutOfRangeException.
            /// </summary>
            public IConditionViewModel CreateConditionViewModel(IConditionGroupViewModel containingGroup, IGraphicalCondition condition)
            {
                switch (condition)
                {
                    case GraphicalComparisonCondition comparisonCondition:
                        return new ComparisonConditionViewModel(containingGroup, comparisonCondition, this);

                    case GraphicalConditionGroup conditionGroup:
                        return new ConditionGroupViewModel(containingGroup, conditionGroup, this);

                    default:
                        throw new ArgumentOutOfRangeException(nameof(condition));
                }
            }

            public IDataSourceViewModel CreateLeftOperandViewModel(GraphicalComparisonCondition condition)
            {
                ArgumentNullException.ThrowIfNull(condition, nameof(condition));

                // A missing operand is replaced by NullDataSource.Instance, so the view model
                // factory always receives a data source.
                IDataSource operand = condition.LeftOperand ?? NullDataSource.Instance;

                // The left-side factory works from the link's model rather than its view model.
                var factory = new LeftOperandFactory(
                    this._activityLink.Model,
                    this._viewModelFactory);

                return this._viewModelFactory.ComparisonConditionOperandViewModel(operand, factory);
            }

            public IDataSourceViewModel CreateRightOperandViewModel(GraphicalComparisonCondition condition)
            {
                ArgumentNullException.ThrowIfNull(condition, nameof(condition));

                IDataSource operand = condition.RightOperand ?? NullDataSource.Instance;

                // The right-side factory needs the left operand to work out its data type. A
                // missing left operand is passed as NullDataSource.Instance because the
                // RightOperandFactory constructor rejects null.
                var factory = new RightOperandFactory(
                    this._activityLink,
                    condition.LeftOperand ?? NullDataSource.Instance,
                    this._viewModelFactory);

                return this._viewModelFactory.ComparisonConditionOperandViewModel(operand, factory);
            }
        }

        /// <summary>
        /// Builds left-operand editors from the ActivityLink model. It offers no constant or
        /// PowerShell expression sources.
        /// </summary>
        private class LeftOperandFactory : IDataSourceViewModelFactory
        {
            private readonly IViewModelFactory _viewModelFactory;
            private readonly ActivityLink _activityLink;

            public LeftOperandFactory(ActivityLink activityLink, IViewModelFactory viewModelFactory)
            {
                this._activityLink = Ensure.Any.IsNotNull(activityLink, nameof(activityLink));
                this._viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            }

            public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
            {
                switch (dataSource)
                {
                    case ActivityOutputDataSource activityOutputDataSource:
                        {
                            // The link stores activity references that are resolved through the
                            // runbook, giving the actual Activity objects at each end of the link.
                            Activity connectedParentActivity = this._activityLink.Runbook.GetActivity(this._activityLink.ParentActivity);
                            Activity connectedChildActivity = this._activityLink.Runbook.GetActivity(this._activityLink.ChildActivity);

                            // The candidate activities are the link's parent activity first,
                            // followed by whatever FindAncestors returns for it.
                            var graph = connectedParentActivity.FindAncestors()
                                .StartWith(connectedParentActivity);

                            return this._viewModelFactory.ActivityOutputDataSourceViewModel(activityOutputDataSource, connectedChildActivity, graph);
                        }

                    case RunbookParameterDataSource runbookParameterDataSource:
                        return this._viewModelFactory.RunbookParameterDataSourceViewModel(runbookParameterDataSource, this._activityLink.Runbook);

                    case VariableAssetDataSource variableDataSource:
                        return this._viewModelFactory.AutomationVariableDataSourceViewModel(variableDataSource);

                    // Any other source, such as a constant, is shown as an unconfigured (null)
                    // data source on the left side.
                    default:
                        return this._viewModelFactory.NullDataSourceViewModel();
                }
            }

            /// <summary>
            /// This is a lazy iterator, so the runbook's parameters are checked each time the list
            /// is enumerated. RunbookParameter is offered only while at least one parameter exists.
            /// </summary>
            public IEnumerable<DataSourceType> GetDataSources()
            {
                yield return DataSourceType.NotConfigured;
                yield return DataSourceType.ActivityOutput;

                if (this._activityLink.Runbook.Parameters.Any())
                {
                    yield return DataSourceType.RunbookParameter;
                }

                yield return DataSourceType.VariableAsset;
            }
        }

        /// <summary>
        /// Builds right-operand editors. The allowed sources and any constant's type follow the
        /// left operand's type, which is fixed per instance; CreateRightOperandViewModel builds a
        /// new instance on every call.
        /// </summary>
        private class RightOperandFactory : IDataSourceViewModelFactory
        {
            private readonly IActivityLinkViewModel _activityLink;
            private readonly IViewModelFactory _viewModelFactory;
            private readonly Type _dataType;

            public RightOperandFactory(
                IActivityLinkViewModel activityLink,
                IDataSource leftOperand,
                IViewModelFactory viewModelFactory)
            {
                this._activityLink = Ensure.Any.IsNotNull(activityLink);
                // The left operand is checked for null but not stored; only its type is kept.
                Ensure.Any.IsNotNull(leftOperand);
                this._viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

                string leftOperandType = leftOperand.TypeName;
                // The data type is resolved once from the left operand's type name and drives both
                // GetDataSources and constant initialisation.
                this._dataType = leftOperandType.GetUnderlyingTypeFromName();
            }

            public IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource)
            {
                switch (dataSource)
                {
                    case ActivityOutputDataSource activityOutputDataSource:
                        {
                            IActivityViewModel parentActivity = this._activityLink.GetParent();
                            IActivityViewModel childActivity = this._activityLink.GetChild();

                            // Works through the activity view models and projects them to models:
                            // the parent activity first, then its ancestors.
                            var graph = parentActivity.GetAncestors()
                                .StartWith(parentActivity)
                                .Select(x => x.Model);

                            return this._viewModelFactory.ActivityOutputDataSourceViewModel(activityOutputDataSource, childActivity.Model, graph);
                        }

                    case VariableAssetDataSource variableDataSource:
                        return this._viewModelFactory.AutomationVariableDataSourceViewModel(variableDataSource);

                    case RunbookParameterDataSource runbookParameterDataSource:
                        return this._viewModelFactory.RunbookParameterDataSourceViewModel(runbookParameterDataSource, this._activityLink.Runbook.Runbook);

                    case ConstantValueDataSource constantValueDataSource:
                        // The passed data source is modified in place. A constant with no value
                        // gets the default value of the left operand's type.
                        if (constantValueDataSource.Value is null)
                        {
                            object value = this._dataType.GetDefaultValue();
                            constantValueDataSource.Value = value;
                        }

                        // Always overwrites the constant's type name with the left operand's type,
                        // so the constant matches it; for a string left operand this becomes
                        // System.String.
                        constantValueDataSource.TypeName = this._dataType.FullName;

                        return this._viewModelFactory.ConstantValueDataSourceViewModel(constantValueDataSource, Array.Empty<string>());

                    case PowerShellExpressionDataSource powerShellDataSource:
                        return this._viewModelFactory.PowerShellExpressionDataSourceViewModel(powerShellDataSource, this._activityLink.Model);

                    case EmptyStringConstantValueDataSource _:
                        return this._viewModelFactory.EmptyStringConstantValueDataSourceViewModel();

                    case NullConstantValueDataSource _:
                        return this._viewModelFactory.NullConstantValueDataSourceViewModel();

                    default:
                        return this._viewModelFactory.NullDataSourceViewModel();
                }
            }

            /// <summary>
            /// For a string left operand the offered list includes ConstantValue only if that type
            /// supports constants, then EmptyStringConstantValue, NullConstantValue,
            /// RunbookParameter when parameters exist, PowerShellExpression and VariableAsset. An
            /// int operand gets neither empty-string nor null.
            /// </summary>
            public IEnumerable<DataSourceType> GetDataSources()
            {
                yield return DataSourceType.NotConfigured;
                yield return DataSourceType.ActivityOutput;

                if (this._dataType.IsConstantValueDataSourceSupported())
                {
                    yield return DataSourceType.ConstantValue;
                }

                // Empty string is offered only when the left type is exactly string.
                if (this._dataType == typeof(string))
                {
                    yield return DataSourceType.EmptyStringConstantValue;
                }

                // Null is offered only for reference types. Nullable value types such as int?
                // report IsValueType as true, so they do not get this option.
                if (!this._dataType.IsValueType)
                {
                    yield return DataSourceType.NullConstantValue;
                }

                // RunbookParameter appears only when the runbook has at least one parameter, the
                // same rule the left side applies.
                if (this._activityLink.Runbook.Parameters.Count != 0)
                {
                    yield return DataSourceType.RunbookParameter;
                }

                yield return DataSourceType.PowerShellExpression;
                yield return DataSourceType.VariableAsset;
            }
        }
    }
}
