/*
 * Dialog model that creates an annotated git tag on a given object reference. The constructor
 * binds the tag service's live tag list into AllTags on the main thread. DoValidate checks TagName
 * and Message against the validator's rules, including that the name is unique within AllTags.
 * DoSave asks the service to create the tag and keeps the result in Tag. The tag subscription
 * lives in _cleanUp until disposal.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class AddAnnotatedGitTagViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// The validator holds no per-dialog state, so one static instance serves every dialog and
    /// reads each model's values on each call.
    /// </summary>
    private static readonly AddOrUpdateGitTagValidator Validator = new();
    private readonly ReadOnlyObservableCollection<GitTag> _allTags;
    private readonly CompositeDisposable _cleanUp;
    private readonly string _objectish;
    private readonly IGitTagsService _tags;
    private string _tagName = string.Empty;
    private string _message = string.Empty;

    public AddAnnotatedGitTagViewModel(string objectish, IMessageService messageService, IGitTagsService tags) : base(messageService)
    {
        _objectish = Ensure.Any.IsNotNull(objectish, nameof(objectish));
        _tags = Ensure.Any.IsNotNull(tags, nameof(tags));

        // Bind keeps _allTags in step with the service's change sets, so the uniqueness rule also
        // sees tags that appear after the dialog opens.
        var allTagsSubscription = tags.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _allTags)
            .Subscribe();

        _cleanUp = new CompositeDisposable
        {
           allTagsSubscription
        };
    }

    public ReadOnlyObservableCollection<GitTag> AllTags => _allTags;

    public string Message
    {
        get => _message;
        set => this.RaiseAndSetIfChanged(ref _message, value);
    }

    public string TagName
    {
        get => _tagName;
        set => this.RaiseAndSetIfChanged(ref _tagName, value);
    }

    public GitTag? Tag { get; private set; }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        // Tag stays null until this call returns. Afterwards it holds whatever CreateAnnotatedTag
        // produced, for the caller to read.
        Tag = _tags.CreateAnnotatedTag(_objectish, TagName, Message);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private class AddOrUpdateGitTagValidator : AbstractValidator<AddAnnotatedGitTagViewModel>
    {
        public AddOrUpdateGitTagValidator()
        {
            RuleFor(x => x.TagName)
                .NotEmpty()
                .WithMessage("You must specify a name for the tag.");

            RuleFor(x => x.TagName)
                .Must(x => !x.ContainsWhiteSpace())
                .WithMessage("Tag names cannot contain spaces.");

            RuleFor(x => x.Message)
                .NotEmpty()
                .WithMessage("You must provide a tag message.");

            // This rule validates the whole model because it compares TagName with AllTags, and
            // OverridePropertyName reports the error against TagName. The comparison ignores case,
            // so "V1.0" clashes with an existing "v1.0". The rule is skipped for an empty name,
            // which the NotEmpty rule already reports.
            RuleFor(x => x)
                .Must(x => !x.AllTags.Any(tag => tag.FriendlyName.Equals(x.TagName, StringComparison.OrdinalIgnoreCase)))
                .When(x => x.TagName.IsNotNullOrEmpty())
                .OverridePropertyName(nameof(TagName))
                .WithMessage("You must specify a unique tag name.");
        }
    }
}
