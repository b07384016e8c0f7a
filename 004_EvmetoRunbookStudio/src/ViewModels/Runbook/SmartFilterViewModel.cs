/*
 * Edits one filter row of a smart activity: it keeps a FilterValue model in step with the user's
 * choice of filter, operation and data source, and reports each edit to the parent activity. The
 * parent's filter list drives SelectedFilter, and each later SelectedFilter change re-filters the
 * operation and data-source lists and may reset the model. A change of data-source type replaces
 * the child designer, whose DataSource value is written back into Value. Validation results from
 * the parent are matched to this row to set IsInvalid and ErrorMessage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class SmartFilterViewModel : ReactiveObject, ISmartFilterViewModel, IDisposable
    {
        /// <summary>
        /// Owns the subscriptions, the source lists and the current data-source designer, so
        /// Dispose releases all of them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly ReadOnlyObservableCollection<KeyValuePair<Relations, string>> _visibleRelations;
        private readonly ReadOnlyObservableCollection<DataSourceType> _availableDataSources;
        private readonly ReadOnlyObservableCollection<SmartFilter> _filters;
        private readonly ObservableAsPropertyHelper<string> _typeName;
        private readonly ObservableAsPropertyHelper<string> _hint;
        private readonly ISmartActivityViewModel _parent;
        private string _errorMessage = string.Empty;
        private bool _isInvalid;
        private string _description;
        private bool _isExpanded;
        private IDataSourceViewModel _dataSourceDesigner;
        private DataSourceType? _dataSourceType;
        private Relations _selectedOperation;
        private SmartFilter _selectedFilter;

        public SmartFilterViewModel(FilterValue filterValue, ISmartActivityViewModel parent, IViewModelFactory viewModelFactory)
        {
            _parent = EnsureArg.IsNotNull(parent, nameof(parent));
            _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Value = EnsureArg.IsNotNull(filterValue, nameof(filterValue));
            Description = FormatFilterDescription();

            Delete = ReactiveCommand.Create(() =>
            {
                _parent.DeleteFilter(Value);
            });

            // Skip(1) drops the null value that WhenAnyValue emits on subscription, so the
            // dependent pipelines start once a filter has actually been matched.
            var filterValueChanged = this.WhenAnyValue(x => x.SelectedFilter).Skip(1);

            // On every change to the parent's filters, SelectedFilter is re-resolved by Value.Id;
            // it becomes null if no filter has that Id.
            _parent.Filters.Connect()
                .Sort(SortExpressionComparer<SmartFilter>.Ascending(x => x.DisplayName))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _filters)
                .Select(_ => Filters.FirstOrDefault(x => Value.Id == x.Id))
                .BindTo(this, x => x.SelectedFilter)
                .DisposeWith(_cleanUp);

            // Holds every Relations member; the dynamic filter below decides which ones the view
            // shows.
            var relations = new SourceList<Relations>().DisposeWith(_cleanUp);
            relations.AddRange(Enum.GetValues(typeof(Relations)).Cast<Relations>());

            relations.Connect()
                .Filter(filterValueChanged.Select(BuildRelationFilter))
                .Transform(relation => new KeyValuePair<Relations, string>(relation, relation.GetFriendlyName()))
                .ObserveOnMainThread()
                .Bind(out _visibleRelations)
                .Do(_ => SelectedOperation = Value.Operation)
                .Subscribe();

            var dataSourceTypes = new SourceList<DataSourceType>().DisposeWith(_cleanUp);
            dataSourceTypes.AddRange(Enum.GetValues<DataSourceType>());

            // Offers only the data-source kinds that BuildDataSourceFilter allows for the selected
            // filter, ordered by enum value.
            dataSourceTypes.Connect()
                .Filter(filterValueChanged.Select(BuildDataSourceFilter))
                .Sort(SortExpressionComparer<DataSourceType>.Ascending(x => x))
                .ObserveOnMainThread()
                .Bind(out _availableDataSources)
                .Do(_ => DataSourceType = DataSourceTypeHelpers.GetTypeCode(Value.DataSource))
                .Subscribe();

            // The extra Skip(1) ignores the first real SelectedFilter value, which is the initial
            // match from the parent's list, so loading an existing filter does not reset it.
            filterValueChanged
                .Skip(1)
                .ObserveOnMainThread()
                .Subscribe(_ => OnFilterChanged());

            this.WhenAnyValue(x => x.SelectedOperation)
                .Skip(1)
                .Subscribe(_ => OnFilterOperationChanged());

            this.WhenAnyValue(x => x.DataSourceType)
                .Skip(1)
                .Subscribe(OnDataSourceChanged);

            // Replacing DataSourceDesigner also re-emits here with the new designer's DataSource,
            // so the model follows whichever designer is current.
            this.WhenAnyValue(x => x.DataSourceDesigner.DataSource)
                .Skip(1)
                .Subscribe(OnDataSourceValueChanged);

            // Name, TypeName and Hint are recomputed on the main thread whenever SelectedFilter
            // changes.
            _name = filterValueChanged.Select(x => x?.DisplayName ?? string.Empty)
                .ToProperty(this, x => x.Name, scheduler: RxSchedulers.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _typeName = filterValueChanged.Select(_ => ResolveTypeName())
                .ToProperty(this, x => x.TypeName, scheduler: RxSchedulers.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _hint = filterValueChanged.Select(filter => filter?.Description ?? string.Empty)
                .ToProperty(this, x => x.Hint, scheduler: RxSchedulers.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            // Skip(1) keeps the initial false from being reported as a user collapse.
            this.WhenAnyValue(x => x.IsExpanded)
                .Skip(1)
                .Subscribe(isExpanded => _parent.MarkExpanded(filterValue, isExpanded));

            // Not skipped, so the parent's current result is applied at once.
            parent.WhenAnyValue(x => x.ValidationResult)
                .Subscribe(ValidationChanged).DisposeWith(_cleanUp);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
        }

        public string Hint => _hint.Value;

        public bool IsInvalid
        {
            get => _isInvalid;
            set => this.RaiseAndSetIfChanged(ref _isInvalid, value);
        }

        public string TypeName => _typeName.Value;

        public FilterValue Value { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public string Name => _name.Value;

        public ReadOnlyObservableCollection<DataSourceType> DataSources => _availableDataSources;
        public ReadOnlyObservableCollection<SmartFilter> Filters => _filters;
        public ReadOnlyObservableCollection<KeyValuePair<Relations, string>> Operations => _visibleRelations;

        public IDataSourceViewModel DataSourceDesigner
        {
            get => _dataSourceDesigner;
            private set => this.RaiseAndSetIfChanged(ref _dataSourceDesigner, value);
        }

        public DataSourceType? DataSourceType
        {
            get => _dataSourceType;
            set => this.RaiseAndSetIfChanged(ref _dataSourceType, value);
        }

        public Relations SelectedOperation
        {
            get => _selectedOperation;
            set => this.RaiseAndSetIfChanged(ref _selectedOperation, value);
        }

        public SmartFilter SelectedFilter
        {
            get => _selectedFilter;
            set => this.RaiseAndSetIfChanged(ref _selectedFilter, value);
        }

        public void Dispose() => _cleanUp.Dispose();

        /// <summary>
        /// Returns the model's existing data source when its kind matches the selected kind,
        /// otherwise a fresh default for the selected kind; a null kind yields
        /// NullDataSource.Instance.
        /// </summary>
        public IDataSource ResolveDataSource(DataSourceType? dataSourceType)
        {
            if (dataSourceType == null)
                return NullDataSource.Instance;

            // Compares against the DataSourceType property rather than the argument; the two match
            // when called from OnDataSourceChanged, which receives the property's new value.
            var typeCodeFilter = DataSourceTypeHelpers.GetTypeCode(Value.DataSource);
            var typeCodeSelected = DataSourceType;
            if (typeCodeFilter != typeCodeSelected)
            {
                return CreateInitialValue();
            }

            return Value.DataSource;
        }

        /// <summary>
        /// A filter with a non-empty Values list is shown as a string choice, whatever its own
        /// TypeName is.
        /// </summary>
        public string ResolveTypeName()
        {
            if (SelectedFilter == null)
                return string.Empty;

            if (SelectedFilter.Values.Count != 0)
            {
                return "System.String";
            }

            return SelectedFilter.TypeName;
        }

        /// <summary>
        /// Builds the predicate for the data-source list; with no filter selected, no kind is
        /// offered.
        /// </summary>
        private Func<DataSourceType, bool> BuildDataSourceFilter(SmartFilter smartFilter)
        {
            return dataSourceType =>
            {
                if (smartFilter == null || SelectedFilter == null) return false;

                // An unresolvable type name falls back to object, so the type-dependent cases are
                // judged against object.
                var type = Type.GetType(SelectedFilter.TypeName, false) ?? typeof(object);
                return dataSourceType switch
                {
                    Shared.Models.DataSourceType.ConstantValue => type.IsConstantValueDataSourceSupported(),
                    Shared.Models.DataSourceType.ActivityOutput => !_parent.IsRoot,
                    Shared.Models.DataSourceType.EmptyStringConstantValue => type == typeof(string),
                    Shared.Models.DataSourceType.RunbookParameter => _parent.Runbook.Parameters.Count != 0,
                    Shared.Models.DataSourceType.NotConfigured or Shared.Models.DataSourceType.PowerShellExpression or Shared.Models.DataSourceType.VariableAsset => true,
                    _ => false
                };
            };
        }

        /// <summary>
        /// Keeps a relation only if all its bits are in the filter's Relations: with Relations 6,
        /// value 4 passes because 4 &amp; 6 = 4, and value 1 fails because 1 &amp; 6 = 0. A null
        /// filter makes the lifted result null, so nothing passes.
        /// </summary>
        private static Func<Relations, bool> BuildRelationFilter(SmartFilter smartFilter) => x => (x & smartFilter?.Relations) == x;

        private string FormatFilterDescription() => $"{Value.Operation.GetFriendlyName()} {Value.DataSource}";

        /// <summary>
        /// Swaps in a new designer for the chosen kind, seeded by ResolveDataSource.
        /// </summary>
        private void OnDataSourceChanged(DataSourceType? dataSourceType)
        {
            if (SelectedFilter == null) return;

            // CompositeDisposable.Remove also disposes the old designer, so it stops feeding
            // values back.
            if (DataSourceDesigner != null)
                _cleanUp.Remove(DataSourceDesigner);

            var initialValue = ResolveDataSource(dataSourceType);

            DataSourceDesigner = _viewModelFactory.CreateDataSourceViewModel(_parent.Model, SelectedFilter, initialValue);
            _cleanUp.Add(DataSourceDesigner);
        }

        private void OnDataSourceValueChanged(IDataSource datasource)
        {
            Value.DataSource = datasource ?? NullDataSource.Instance;
            Description = FormatFilterDescription();

            _parent.MarkChanged(true);
        }

        /// <summary>
        /// Does nothing unless the user picked a filter with a different Id. Otherwise it resets
        /// the model to that filter's default operation and an empty data source.
        /// </summary>
        private void OnFilterChanged()
        {
            if (SelectedFilter == null || SelectedFilter.Id.Equals(Value.Id, StringComparison.Ordinal))
                return;

            var defaultOperation = SelectedFilter.Relations.GetDefault();

            Value.Id = SelectedFilter.Id;
            Value.DataSource = new NullDataSource();
            Value.Operation = defaultOperation;

            // Value.Operation is set first, so the resulting OnFilterOperationChanged call finds
            // the values equal and returns early.
            SelectedOperation = defaultOperation;
            // Sets the enum's default member, not null, so OnDataSourceChanged builds a designer
            // for that kind when the value changes.
            DataSourceType = default(Shared.Models.DataSourceType);

            _parent.MarkChanged(true);
        }

        private void OnFilterOperationChanged()
        {
            // The equality guard stops restored selections from marking the activity as changed.
            if (Value.Operation == SelectedOperation) return;

            Value.Operation = SelectedOperation;
            Description = FormatFilterDescription();

            _parent.MarkChanged(true);
        }

        /// <summary>
        /// A null result is treated as having no errors, which clears the invalid state.
        /// </summary>
        private void ValidationChanged(ValidationResult validationResult)
        {
            if (validationResult == null)
                validationResult = new ValidationResult();

            // AttemptedValue is typed object, so this is a reference comparison: only failures
            // raised for this exact FilterValue instance count.
            var failures = validationResult.Errors.Where(x => x.AttemptedValue == Value).ToList();

            if (failures.Count != 0)
            {
                IsInvalid = true;
                // Each failure is turned into text with its ToString, one per line.
                ErrorMessage = string.Join(Environment.NewLine, failures);
            }
            else
            {
                IsInvalid = false;
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Builds an empty data source for the selected kind when the model's current one is of a
        /// different kind.
        /// </summary>
        private IDataSource CreateInitialValue()
        {
            if (DataSourceType == Shared.Models.DataSourceType.ConstantValue)
            {
                var typeName = SelectedFilter.TypeName;
                var underlyingType = TypeHelper.GetUnderlyingTypeFromName(SelectedFilter.TypeName);
                // Seeds the constant with the default of the filter's underlying type, or null
                // when that type cannot be resolved.
                return new ConstantValueDataSource(underlyingType?.GetDefaultValue())
                {
                    TypeName = typeName
                };
            }

            // Falls back to NullDataSource.Instance when no kind is selected or the helper returns
            // null.
            return (DataSourceType.HasValue ? DataSourceTypeHelpers.CreateDataSource(DataSourceType.Value, null) : null) ?? NullDataSource.Instance;
        }
    }
}
