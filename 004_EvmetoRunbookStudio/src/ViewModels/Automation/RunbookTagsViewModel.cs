using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;
using ReactiveUI;

#pragma warning disable CA1822 // Mark members as static

namespace Evmeto.RunbookStudio.ViewModels.Automation;

/// <summary>
/// View model for the runbook tags dialog.
/// </summary>
public sealed class RunbookTagsViewModel : SaveDialogWindowBase
{
    private static readonly RunbookTagsValidator Validator = new();
    /// <summary>
    /// Tags are keyed by their list position rather than by name, so two rows with the same name
    /// can exist at once and be reported by validation instead of colliding in the cache.
    /// </summary>
    private readonly SourceCache<KeyValuePair<int, KeyValuePair<string, string>>, int> _sourceCache = new(x => x.Key);
    private readonly IObservableCache<RunbookTagViewModel, int> _transformedCache;
    private readonly IAutomationRunbookService _runbookService;
    private readonly SerialDisposable _autoSelector = new();
    private readonly CompositeDisposable _cleanUp;
    private string _newTagName = string.Empty;
    private string _newTagValue = string.Empty;
    private RunbookTagViewModel? _selectedItem;

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookTagsViewModel"/> class.
    /// </summary>
    /// <param name="runbook">The runbook.</param>
    /// <param name="runbookService">The runbook service.</param>
    /// <param name="messageService">The message service.</param>
    public RunbookTagsViewModel(
        AutomationRunbook runbook,
        IAutomationRunbookService runbookService,
        IMessageService messageService)
        : base(messageService)
    {
        Runbook = Ensure.Any.IsNotNull(runbook);
        _runbookService = Ensure.Any.IsNotNull(runbookService);

        DiscardAllChanges = ReactiveCommand.Create(OnDiscardAllChanges);

        // Map tags into index / key / value pairs for tracking duplicates.
        var index = 0;
        // The counter is captured by the lambda and incremented per tag, so three tags get keys 0,
        // 1 and 2 in enumeration order.
        _sourceCache.AddOrUpdate(runbook.Tags.Select(x => new KeyValuePair<int, KeyValuePair<string, string>>(index++, x)));

        _transformedCache = _sourceCache
            .Connect()
            .Transform(x => new RunbookTagViewModel(this, x.Key, x.Value))
            .AsObservableCache();

        // Sorting by Index keeps the displayed order equal to the key order, which the cache
        // itself does not preserve.
        var tagsSubscription = _transformedCache
            .Connect()
            .Sort(SortExpressionComparer<RunbookTagViewModel>.Ascending(x => x.Index))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out var tags, resetThreshold: 25)
            .DisposeMany()
            .Subscribe();

        // Any tag's validation change triggers revalidation of the whole dialog, batched over half
        // a second so a burst of edits runs the validator once.
        var validationSubscription = _transformedCache
            .Connect()
            .AutoRefresh(x => x.ValidationResult)
            .Batch(TimeSpan.FromMilliseconds(500))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(_ => ValidationResult = Validator.Validate(this)).Subscribe();

        Tags = tags;

        // Typing a name adds a tag once input pauses for half a second; empty names are ignored,
        // so clearing the field after an add does not loop.
        this.WhenAnyValue(x => x.NewTagName)
            .Throttle(TimeSpan.FromMilliseconds(500), RxSchedulers.MainThreadScheduler)
            .Where(x => x.IsNotNullOrEmpty())
            .Subscribe(_ => AddTag());

        // Disposing the source cache completes the pipelines built on it; the name subscription is
        // not included here.
        _cleanUp = new CompositeDisposable(_sourceCache, _autoSelector, tagsSubscription, validationSubscription);
    }

    /// <summary>
    /// Gets a command that discards all changes and restores the values
    /// to those that were present when the dialog loaded.
    /// </summary>
    public ReactiveCommand<Unit, Unit> DiscardAllChanges { get; }

    /// <summary>
    /// Gets the runbook to edit.
    /// </summary>
    public AutomationRunbook Runbook { get; }

    /// <summary>
    /// Gets or sets the name of a new tag to add.
    /// </summary>
    public string NewTagName
    {
        get => _newTagName;
        set => this.RaiseAndSetIfChanged(ref _newTagName, value);
    }

    /// <summary>
    /// Gets or sets the value of a new tag to add.
    /// </summary>
    public string NewTagValue
    {
        get => _newTagValue;
        set => this.RaiseAndSetIfChanged(ref _newTagValue, value);
    }

    /// <summary>
    /// Gets or sets the selected tag.
    /// </summary>
    [NotValidated]
    public RunbookTagViewModel? SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    /// <summary>
    /// Gets the tags to display.
    /// </summary>
    [NotValidated]
    public ReadOnlyObservableCollection<RunbookTagViewModel> Tags { get; }

    /// <summary>
    /// Removes the tag at the specified index.
    /// </summary>
    /// <param name="index">The tag index.</param>
    public void RemoveTag(int index)
    {
        _sourceCache.Edit(updater =>
        {
            // Removing tag 1 of keys 0, 1, 2 leaves 0 and 2; renumbering gives 0 and 1 so that
            // AddTag's next key, taken from Count, cannot land on an existing key.
            _sourceCache.Remove(index);

            // Remove and re-add the items sequentially, so the index numbers
            // are consistent.
            var items = _sourceCache.Items.OrderBy(x => x.Key).Select(x => x.Value).ToList();

            // Clearing before re-adding makes every item a fresh add, so each row view model is
            // rebuilt with its new Index.
            _sourceCache.Clear();

            index = 0;
            updater.AddOrUpdate(items.Select(x => new KeyValuePair<int, KeyValuePair<string, string>>(index++, x)));
        });
    }

    /// <summary>
    /// Updates a tag.
    /// </summary>
    /// <param name="index">The tag index.</param>
    /// <param name="name">The tag name.</param>
    /// <param name="value">The tag value.</param>
    public void UpdateTag(int index, string name, string value)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(value);

        var tag = new KeyValuePair<string, string>(name, value);

        // The same index replaces the existing entry in place rather than adding a row.
        _sourceCache.AddOrUpdate(new KeyValuePair<int, KeyValuePair<string, string>>(index, tag));
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();

        base.Dispose(disposing);
    }

    /// <inheritdoc />
    protected override async Task DoSave()
    {
        var tags = _sourceCache.Items.Select(x => x.Value);

        // Building a dictionary throws if two tags share a name, so duplicates must be caught by
        // validation before saving.
        Runbook.Tags = new Dictionary<string, string>(tags);

        Result = await _runbookService.UpdateAsync(Runbook);
    }

    /// <inheritdoc />
    protected override async Task<ValidationResult> DoValidate() =>
        await Validator.ValidateAsync(this);

    private void AddTag()
    {
        ValidationResult = Validator.Validate(this);

        // Only errors on the new tag name block adding; errors on existing rows do not.
        if (ValidationResult?.Errors.Any(x => x.PropertyName.Equals(nameof(NewTagName), StringComparison.Ordinal)) == true)
        {
            return;
        }

        _sourceCache.Edit(updater =>
        {
            // Count equals the next free key only while keys stay contiguous from zero, which
            // RemoveTag and OnDiscardAllChanges maintain.
            var index = updater.Count;

            var tag = new KeyValuePair<string, string>(NewTagName, NewTagValue);

            updater.AddOrUpdate(new KeyValuePair<int, KeyValuePair<string, string>>(index, tag));

            // Select the new tag, once it's appeared in the observable cache
            SelectWhenLoaded(index);
        });

        // Resetting the name emits an empty value, which the name filter ignores, so no second tag
        // is added.
        NewTagName = string.Empty;
        NewTagValue = string.Empty;
    }

    private void OnDiscardAllChanges()
    {
        _sourceCache.Edit(updater =>
        {
            updater.Clear();
            // Both the updater and the cache are cleared before Runbook.Tags is reloaded with keys
            // renumbered from zero.
            _sourceCache.Clear();

            var index = 0;
            updater.AddOrUpdate(Runbook.Tags.Select(x => new KeyValuePair<int, KeyValuePair<string, string>>(index++, x)));
        });
    }

    private void SelectWhenLoaded(int index)
    {
        // Assigning to the serial disposable drops any earlier pending selection, so only the most
        // recently added tag is selected.
        _autoSelector.Disposable = _transformedCache
            .Watch(index)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(change => SelectedItem = change.Current);
    }
}
