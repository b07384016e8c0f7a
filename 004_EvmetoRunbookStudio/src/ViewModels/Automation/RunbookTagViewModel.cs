using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;
using ReactiveUI;

#pragma warning disable CA1822 // Mark members as static

namespace Evmeto.RunbookStudio.ViewModels.Automation;

/// <summary>
/// View model for a runbook tag.
/// </summary>
public sealed class RunbookTagViewModel : ReactiveObject
{
    private static readonly RunbookTagValidator Validator = new();
    private readonly RunbookTagsViewModel _parent;
    private KeyValuePair<string, string> _savedValue;
    private bool _isAdding;
    private bool _isEditing;
    private bool _isSelected;
    private string _name = string.Empty;
    private string _value = string.Empty;
    private ValidationResult _validationResult = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookTagViewModel"/> class.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="index">The index.</param>
    /// <param name="tag">The tag.</param>
    public RunbookTagViewModel(RunbookTagsViewModel parent, int index, KeyValuePair<string, string> tag)
    {
        _parent = Ensure.Any.IsNotNull(parent);
        _savedValue = tag;

        Index = index;
        Name = tag.Key;
        Value = tag.Value;
        // A tag with an empty value is treated as newly added, which defers validation until the
        // row is left.
        IsAdding = string.IsNullOrEmpty(tag.Value);

        DiscardTag = ReactiveCommand.Create(() => _parent.RemoveTag(Index));

        this.WhenAnyValue(x => x.IsSelected)
            .Subscribe(isSelected => IsEditing = isSelected || IsAdding || HasErrors);

        // Skipping the initial value means validation is forced only when a row loses selection,
        // not at construction.
        this.WhenAnyValue(x => x.IsSelected)
            .Skip(1)
            .WhereFalse()
            .Subscribe(_ => Validate(force: true));

        // Name and value edits are pushed to the parent only after half a second without changes.
        this.WhenAnyValue(x => x.Name, x => x.Value)
            .Throttle(TimeSpan.FromMilliseconds(500), RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => OnUpdateTag());
    }

    /// <summary>
    /// Gets all available tags.
    /// </summary>
    public IEnumerable<RunbookTagViewModel> AllTags => _parent.Tags;

    /// <summary>
    /// Gets a command that removes this tag from the list.
    /// </summary>
    public ReactiveCommand<Unit, Unit>? DiscardTag { get; }

    /// <summary>
    /// Gets a value indicating whether this instance has errors.
    /// </summary>
    public bool HasErrors => !ValidationResult.IsValid;

    /// <summary>
    /// Gets the index of the tag.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Gets whether the tag is being added to the list.
    /// </summary>
    public bool IsAdding
    {
        get => _isAdding;
        private set => this.RaiseAndSetIfChanged(ref _isAdding, value);
    }

    /// <summary>
    /// Gets a value indicating whether any modifications to this tag have been made.
    /// </summary>
    public bool IsChanged =>
        !_savedValue.Key.Equals(Name, StringComparison.OrdinalIgnoreCase) ||
        !_savedValue.Value.Equals(Value, StringComparison.Ordinal);

    /// <summary>
    /// Gets or sets a value indicating whether this instance is being edited.
    /// </summary>
    public bool IsEditing
    {
        get => _isEditing;
        set => this.RaiseAndSetIfChanged(ref _isEditing, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    /// <summary>
    /// Gets or sets the tag name.
    /// </summary>
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    /// <summary>
    /// Gets or sets the validation result for this tag.
    /// </summary>
    public ValidationResult ValidationResult
    {
        get => _validationResult;
        set => this.RaiseAndSetIfChanged(ref _validationResult, value);
    }

    /// <summary>
    /// Gets or sets the tag value.
    /// </summary>
    public string Value
    {
        get => _value;
        set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    /// <inheritdoc />
    public override string ToString() => $"{Name} : {Value}";

    private void OnUpdateTag()
    {
        Validate();

        if (!IsChanged)
        {
            return;
        }

        if (IsAdding)
        {
            // A new tag is not committed until it has a value; clearing IsAdding here lets the
            // later error check apply.
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }

            IsAdding = false;
        }

        if (HasErrors)
        {
            return;
        }

        // The saved value is updated before the parent is called, so IsChanged becomes false for
        // the committed state.
        _savedValue = new KeyValuePair<string, string>(Name, Value);

        // The parent replaces the entry at this index, which builds a new row view model for it.
        _parent.UpdateTag(Index, Name, Value);
    }

    private void Validate(bool force = false)
    {
        if (IsAdding && !force)
        {
            // For blank tags, flag the error when the user actually tries to commit
            // the entry, for example, by navigating elsewhere.
            return;
        }

        // Once validation runs on a forced or normal path, the row is no longer treated as being
        // added.
        IsAdding = false;

        ValidationResult = Validator.Validate(this);
    }
}
