using DynamicData.Kernel;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators.VersionControl;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

/// <summary>
/// Dialog model for adding a git profile or editing one; a null profile means add, otherwise the
/// given profile's name and e-mail are edited in place and written back to the profile service.
/// Profile holds the saved profile afterwards.
/// </summary>
public sealed class AddOrUpdateGitProfileViewModel : SaveDialogWindowBase, IHasValidationResult
{
    private static readonly AddOrUpdateGitProfileValidator Validator = new();

    private readonly IGitProfileService _profiles;

    private string _email;
    private string _name;
    private string _profileName;

    public AddOrUpdateGitProfileViewModel(IMessageService messageService, IGitProfileService profiles, GitProfile? profile = null)
        : base(messageService)
    {
        _profiles = Ensure.Any.IsNotNull(profiles, nameof(profiles));

        Profile = profile;

        using (SuppressChangeNotifications())
        {
            ProfileName = profile?.ProfileName ?? string.Empty;
            Name = profile?.Name ?? string.Empty;
            Email = profile?.Email ?? string.Empty;
        }
    }

    public string Email
    {
        get => _email;
        set => this.RaiseAndSetIfChanged(ref _email, value);
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    /// <summary>
    /// Gets the profile being edited, or the new one once saved; null while adding.
    /// </summary>
    public GitProfile? Profile { get; private set; }

    public string ProfileName
    {
        get => _profileName;
        set => this.RaiseAndSetIfChanged(ref _profileName, value);
    }

    /// <summary>
    /// Looks up an existing profile by name, ignoring case.
    /// </summary>
    public Optional<GitProfile> Lookup(string profileName) => _profiles.Lookup(profileName);

    protected override Task DoSave()
    {
        if (Profile is null)
        {
            Profile = new GitProfile(ProfileName, Name, Email);
        }
        else
        {
            // The profile name is the key and stays as it is.
            Profile.Name = Name;
            Profile.Email = Email;
        }

        _profiles.AddOrUpdate(Profile);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }
}
