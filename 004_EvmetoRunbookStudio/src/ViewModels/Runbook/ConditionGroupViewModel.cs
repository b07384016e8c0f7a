/*
 * Keeps a condition group's model list and its child view models in step. A DynamicData SourceList
 * mirrors Model.Conditions, and one published change stream feeds both the count property and a
 * transform into child view models, which are bound on the main thread. Each child's Remove
 * command is merged into a single stream that deletes the matching model from both lists. A group
 * left empty asks its containing group to remove it. Root groups validate with the injected
 * validator, while nested groups defer to their containing group. Dispose tears down everything
 * held in _cleanUp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Models;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ConditionGroupViewModel : ConditionViewModel, IConditionGroupViewModel
    {
        /// <summary>
        /// Null for nested groups, so Validate falls through to Group.Validate and climbs until it
        /// reaches the root, which owns the validator.
        /// </summary>
        private readonly IValidator<IConditionViewModel>? _validator;
        private readonly CompositeDisposable _cleanUp;
        /// <summary>
        /// Holds the same items as Model.Conditions; every add and remove below touches both lists
        /// so they stay aligned.
        /// </summary>
        private readonly SourceList<IGraphicalCondition> _source = new SourceList<IGraphicalCondition>();
        private ReadOnlyObservableCollection<IConditionViewModel> _conditions;
        private ObservableAsPropertyHelper<int> _conditionCount;
        private LogicalOperator _logicalOperator;
        /// <summary>
        /// AddGroup is disabled in a group whose Depth equals this value, so with the root at 1 the
        /// tree has at most five levels of groups.
        /// </summary>
        private const int MaxDepth = 5;

        public ConditionGroupViewModel(GraphicalConditionGroup condition, IValidator<IConditionViewModel> validator, IGraphicalConditionViewModelFactory viewModelFactory)
            : base(condition)
        {
            _validator = Ensure.Any.IsNotNull(validator);

            // The root group has no containing group, so Group stays null in the base class and
            // OnRemove never asks a parent to drop it.
            Depth = 1;
            LogicalOperator = condition.LogicalOperator;

            AddCondition = ReactiveCommand.Create(OnAddCondition);
            AddGroup = ReactiveCommand.Create(OnAddGroup);
            // Initialize assigns _conditions and _conditionCount, so Conditions and ConditionCount
            // are unusable until it has run.
            _cleanUp = Initialize(viewModelFactory);
        }

        public ConditionGroupViewModel(IConditionGroupViewModel containingGroup, GraphicalConditionGroup condition, IGraphicalConditionViewModelFactory viewModelFactory)
            : base(containingGroup, condition)
        {
            Ensure.Any.IsNotNull(viewModelFactory);

            _validator = null;
            LogicalOperator = condition.LogicalOperator;
            Depth = containingGroup.Depth + 1;

            AddCondition = ReactiveCommand.Create(OnAddCondition);
            AddGroup = ReactiveCommand.Create(
                            OnAddGroup,
                            Observable.Return(Depth != MaxDepth));
            _cleanUp = Initialize(viewModelFactory);
        }

        public ReactiveCommand<Unit, Unit> AddCondition { get; }

        public ReactiveCommand<Unit, Unit> AddGroup { get; }

        public int ConditionCount => _conditionCount.Value;

        public ReadOnlyObservableCollection<IConditionViewModel> Conditions => _conditions;

        public LogicalOperator LogicalOperator
        {
            get => _logicalOperator;
            set => this.RaiseAndSetIfChanged(ref _logicalOperator, value);
        }

        public new GraphicalConditionGroup Model => (GraphicalConditionGroup)base.Model;

        /// <summary>
        /// Example: a depth-3 group calls Group.Validate on depth 2, which calls it on the root,
        /// which runs _validator; each level stores the returned result in its own
        /// ValidationResult.
        /// </summary>
        public new ValidationResult Validate() => ValidationResult = _validator?.Validate(this) ?? Group?.Validate() ?? new ValidationResult();

        public int Depth { get; }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        public void OnAddCondition()
        {
            var condition = new GraphicalComparisonCondition();
            // Adding to _source pushes a change that the transform turns into a new child view
            // model, and that in turn reaches OnConditionsChanged.
            Model.Conditions.Add(condition);
            _source.Add(condition);
        }

        public void OnAddGroup()
        {
            // A new group starts with one comparison, so it is never empty when first shown.
            var condition = new GraphicalComparisonCondition();
            var conditionGroup = new GraphicalConditionGroup();
            conditionGroup.Conditions.Add(condition);
            Model.Conditions.Add(conditionGroup);
            _source.Add(conditionGroup);
        }

        /// <summary>
        /// Child groups call this through Group when they become empty.
        /// </summary>
        public void RemoveCondition(IGraphicalCondition condition)
        {
            Ensure.Any.IsNotNull(condition, nameof(condition));
            _source.Remove(condition);
            Model.Conditions.Remove(condition);
            Validate();
        }

        private CompositeDisposable Initialize(IGraphicalConditionViewModelFactory viewModelFactory)
        {
            // Seeding before Connect means the first change set already carries the existing
            // conditions.
            _source.AddRange(Model.Conditions);
            // Publish lets the count and the transform share one upstream subscription; nothing
            // flows until connectable.Connect() is subscribed inside the composite, after both
            // consumers are attached.
            var connectable = _source.Connect().Publish();

            _conditionCount = connectable.ForAggregation().Count().ToProperty(this, x => x.ConditionCount);

            // Bind(out _conditions) assigns _conditions while this argument list is being
            // evaluated, so Conditions is already set when the remove subscription is built just
            // after it.
            return new CompositeDisposable(
                // Source list
                _source,

                // Count observable
                _conditionCount,

                // Condition list binding
                connectable.Transform(condition => viewModelFactory.CreateConditionViewModel(this, condition))
                            .ObserveOn(RxSchedulers.MainThreadScheduler)
                            .Bind(out _conditions)
                            .DisposeMany()
                            .ToCollection()
                            .Subscribe(OnConditionsChanged),

                // Remove subscription
                Conditions.ToObservableChangeSet()
                          .AutoRefresh(x => x.Remove)
                          .MergeMany(_ => WhenAnyConditionRemoved())
                          .Subscribe(OnRemove),

                // Multi-bind
                connectable.Connect(),

                // Property updates
                this.WhenAnyValue(x => x.LogicalOperator)
                    .Subscribe(x => Model.LogicalOperator = x)
            );
        }

        /// <summary>
        /// Items arrive in list order. Example: three children get Position 0, 1 and 2, and only
        /// the third gets IsLast true; each child's Remove can-execute reads these values.
        /// </summary>
        private void OnConditionsChanged(IReadOnlyCollection<IConditionViewModel> items)
        {
            var count = items.Count;

            for (var i = 0; i < count; ++i)
            {
                items.ElementAt(i).IsLast = (i == count - 1);
                items.ElementAt(i).Position = i;
            }

            Validate();
        }

        /// <summary>
        /// Receives the model of the child whose Remove command fired.
        /// </summary>
        private void OnRemove(IGraphicalCondition condition)
        {
            _source.Remove(condition);
            Model.Conditions.Remove(condition);

            // Example: a nested group's only comparison is removed, so the count drops to 0 and
            // the parent group removes this group's model in turn.
            if (_source.Count == 0)
            {
                Group?.RemoveCondition(Model);
            }

            Validate();
        }

        /// <summary>
        /// Builds the merge over the Conditions present at the time of the call; AutoRefresh and
        /// MergeMany rebuild it as the children change.
        /// </summary>
        private IObservable<IGraphicalCondition> WhenAnyConditionRemoved()
        {
            return Observable.Merge(
                Conditions.Select(x => x.Remove.Select(_ => x.Model)));
        }
    }
}
