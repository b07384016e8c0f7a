/*
 * Lets a user sign in to a Git host with a personal access token alone, then shows the connected
 * account; no host domain is entered here. The constructor reads the provider's stored profile, or
 * a default one, into bindable properties. Connect authenticates and adopts the returned profile,
 * Cancel reloads the stored profile, Disconnect removes stored authentication, and Edit reopens
 * the form. Avatar, UserName, IsConnected and IsEditing have private setters, so only the
 * constructor and these commands change connection state. The view model owns the token
 * SecureString and disposes it when it is replaced and on Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using DynamicData.Kernel;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Helpers;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class BasicGitAuthenticationViewModel : RunbookStudioView, IGitAuthenticationViewModel
    {
        private readonly IMessageService _messageService;
        private readonly ITeamService _teamService;

        /// <summary>
        /// One instance serves every view model, because its rule reads only the view model passed
        /// in.
        /// </summary>
        private static readonly Validator TheValidator = new Validator();

        private string _avatar;
        private bool _isConnected;
        private bool _isEditing;
        private bool _isSelected;
        private SecureString _personalAccessToken;
        private string _userName;

        public BasicGitAuthenticationViewModel(
            GitProvider provider,
            IDialogService dialogService,
            IMessageService messageService,
            ITeamService teamService)
            : base(messageService)
        {
            EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            // messageService goes both to the base class and to this field, which OnConnect uses
            // for the busy cursor.
            _messageService = EnsureThat.Ensure.Any.IsNotNull(messageService, nameof(messageService));
            _teamService = EnsureThat.Ensure.Any.IsNotNull(teamService, nameof (teamService));

            Provider         = provider;
            var profile      = GetAuthenticationProfileOrDefault();
            Avatar           = profile.Avatar;
            UserName         = profile.UserName;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            // A profile with a non-empty avatar counts as connected; otherwise the form opens in
            // editing mode.
            IsConnected      = profile.Avatar.IsNotNullOrEmpty();
            IsEditing        = !IsConnected;

            var isConnected = this.WhenAnyValue(x => x.IsConnected);
            // Edit, Cancel and Disconnect are enabled only while IsConnected is true.
            Edit = ReactiveCommand.Create(OnEdit, isConnected);
            Cancel = ReactiveCommand.Create(OnCancel, isConnected);
            // Connect is enabled only while the latest ValidationResult is valid.
            var isValid = this.WhenAnyValue(x => x.ValidationResult).Select(x => x.IsValid);

            Connect    = ReactiveCommand.CreateFromTask(OnConnect, isValid);
            // A Connect failure is shown as the exception's full ToString text, which includes the
            // stack trace, while a Disconnect failure passes the exception itself to ShowError.
            Connect.ThrownExceptions.Subscribe(e =>
            {
                dialogService.ShowError(e.ToString());
            });

            Disconnect = ReactiveCommand.Create(OnDisconnect, isConnected);
            Disconnect.ThrownExceptions.Subscribe(dialogService.ShowError);

            EnableAllProperties();
        }

        [NotValidated]
        public bool IsEditing
        {
            get => _isEditing;
            private set => this.RaiseAndSetIfChanged(ref _isEditing, value);
        }

        [NotValidated]
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public SecureString PersonalAccessToken
        {
            get => _personalAccessToken;
            // Assigning a new token disposes the previous one, so other code must not keep using
            // an instance after it has been replaced.
            set
            {
                _personalAccessToken?.Dispose();
                this.RaiseAndSetIfChanged(ref _personalAccessToken, value);
            }
        }

        public GitProvider Provider { get; }

        public string Avatar
        {
            get => _avatar;
            private set => this.RaiseAndSetIfChanged(ref _avatar, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Connect { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Disconnect { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Edit { get; }

        [NotValidated]
        public bool IsConnected
        {
            get => _isConnected;
            private set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        public string ProviderName => Provider.GetDescription();

        public string UserName
        {
            get => _userName;
            private set => this.RaiseAndSetIfChanged(ref _userName, value);
        }

        protected override void Dispose(bool disposing)
        {
            PersonalAccessToken?.Dispose();
            base.Dispose(disposing);
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await TheValidator.ValidateAsync(this);
        }

        private GitHostProfile GetAuthenticationProfileOrDefault()
        {
            var credentials = _teamService.GetCredentials(Provider);
            // The default-profile factory runs only when the team service has no stored
            // credentials for this provider.
            return credentials.ValueOr(() => Provider.CreateDefaultProfile());
        }

        private void OnCancel()
        {
            // Discards unsaved edits by reloading avatar, user name and token from the stored
            // profile, recomputing IsConnected from its avatar.
            var profile      = GetAuthenticationProfileOrDefault();
            Avatar           = profile.Avatar;
            UserName         = profile.UserName;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            IsConnected      = profile.Avatar.IsNotNullOrEmpty();
            IsEditing        = false;
        }

        private async Task OnConnect()
        {
            // The using block releases the busy cursor even if authentication throws; then none of
            // the properties below change.
            using (_messageService.ShowBusyCursor())
            {
                var profile = GetAuthenticationProfileOrDefault();

                // Only the token is written onto the stored or default profile; every other field
                // is sent as loaded.
                profile.PersonalAccessToken = PersonalAccessToken.ConvertToUnsecureString();
                // The profile the service returns replaces the local one, so the values shown
                // afterwards come from that result.
                profile                  = await _teamService.AuthenticateProvider(Provider, profile);

                PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
                Avatar           = profile.Avatar;
                UserName         = profile.UserName;
                IsConnected      = true;
                IsEditing        = false;
            }
        }

        private void OnDisconnect()
        {
            _teamService.RemoveGitAuthentication(Provider);
            Avatar           = string.Empty;
            UserName         = string.Empty;
            // The token is replaced with an empty SecureString rather than null.
            PersonalAccessToken = new SecureString();
            IsConnected      = false;
            IsEditing        = true;
        }

        private void OnEdit()
        {
            IsEditing = true;
        }

        private class Validator : AbstractValidator<BasicGitAuthenticationViewModel>
        {
            public Validator()
            {
                // An empty token, such as the one OnDisconnect leaves, fails this rule, so Connect
                // stays disabled until a token is typed.
                RuleFor(x => x.PersonalAccessToken)
                    .Must(x => x?.Length != 0)
                    .WithMessage("You must specify a valid Personal Access Token.");
            }
        }
    }
}
