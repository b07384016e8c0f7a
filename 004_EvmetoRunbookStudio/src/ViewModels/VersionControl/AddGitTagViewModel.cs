/*
 * Creates a tag on a fixed objectish through the tags service. The constructor binds the service's
 * tag change set on the main-thread scheduler into AllTags, without sorting, and the subscription
 * is held until Dispose. The validator uses AllTags to reject a name that is already taken. DoSave
 * passes TagName and the stored objectish to CreateTag and keeps the result in Tag.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

/// <summary>
/// Dialog that creates a lightweight tag on the given objectish; Tag stays unset unless the save
/// succeeds.
/// </summary>
public sealed class AddGitTagViewModel : SaveDialogWindowBase, IHasValidationResult
{
    /// <summary>
    /// A single validator serves every instance because its rules read only the view model passed
    /// to ValidateAsync.
    /// </summary>
    private static readonly AddGitTagValidator Validator = new();

    private readonly ReadOnlyObservableCollection<GitTag> _allTags;
    private readonly CompositeDisposable _cleanUp = new();
    /// <summary>
    /// Kept as the caller gave it and passed unchanged to CreateTag.
    /// </summary>
    private readonly string _objectish;
    private readonly IGitTagsService _tags;

    private string _tagName = string.Empty;

    public AddGitTagViewModel(string objectish, IMessageService messageService, IGitTagsService tags)
        : base(messageService)
    {
        _objectish = Ensure.Any.IsNotNull(objectish, nameof(objectish));
        _tags = Ensure.Any.IsNotNull(tags, nameof(tags));

        // The tag list is bound on the UI thread, so the duplicate check uses the tags from the
        // last dispatched change.
        _tags.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _allTags)
            .Subscribe()
            .DisposeWith(_cleanUp);
    }

    public ReadOnlyObservableCollection<GitTag> AllTags => _allTags;

    public GitTag? Tag { get; private set; }

    public string TagName
    {
        get => _tagName;
        set => this.RaiseAndSetIfChanged(ref _tagName, value);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Ending the subscription stops updates to AllTags before the base class disposes.
            _cleanUp.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        Tag = _tags.CreateTag(TagName, _objectish);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private sealed class AddGitTagValidator : AbstractValidator<AddGitTagViewModel>
    {
        public AddGitTagValidator()
        {
            RuleFor(x => x.TagName)
                .NotEmpty()
                .WithMessage("You must specify a name for the tag.");

            RuleFor(x => x.TagName)
                .Must(x => !x.ContainsWhiteSpace())
                .WithMessage("Tag names cannot contain spaces.");

            // The rule targets the whole object because it needs both AllTags and TagName, and the
            // error is reported against TagName. Names are compared ignoring case, so an existing
            // "v1.0" rejects "V1.0". When the name is empty, only the NotEmpty rule reports.
            RuleFor(x => x)
                .Must(x => !x.AllTags.Any(tag => tag.FriendlyName.EqualsIgnoreCase(x.TagName)))
                .When(x => x.TagName.IsNotNullOrEmpty())
                .OverridePropertyName(nameof(TagName))
                .WithMessage("You must specify a unique tag name.");
        }
    }
}
