/*
 * Lets a user sign in to a Git host that needs both a host domain and a personal access token,
 * then shows the connected account. The constructor loads the provider's stored profile from the
 * team service, or the provider's default profile when none is stored, and copies it into bindable
 * properties. Four commands move between states: Connect authenticates and adopts the returned
 * profile, Cancel reloads the stored profile, Disconnect removes stored authentication and clears
 * the fields, and Edit reopens the form. The token SecureString belongs to the view model, which
 * disposes it when it is replaced and on Dispose.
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
    public sealed class AdvancedGitAuthenticationViewModel : RunbookStudioView, IGitAuthenticationViewModel
    {
        private readonly ITeamService _teamService;

        /// <summary>
        /// Built once and shared by every instance; its rules read only the instance passed to
        /// ValidateAsync, so one copy serves all view models.
        /// </summary>
        private static readonly Validator TheValidator = new Validator();

        private string _avatar;
        private string _hostDomain;
        private bool _isConnected;
        private bool _isEditing;
        private bool _isSelected;
        private SecureString _personalAccessToken;
        private string _userName;

        public AdvancedGitAuthenticationViewModel(
            GitProvider provider,
            IDialogService dialogService,
            IMessageService messageService,
            ITeamService teamService)
            : base(messageService)
        {
            // dialogService is checked but not stored; only the error subscriptions below use it.
            EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = EnsureThat.Ensure.Any.IsNotNull(teamService, nameof (teamService));

            Provider         = provider;
            var profile      = GetAuthenticationProfileOrDefault();
            Avatar           = profile.Avatar;
            UserName         = profile.UserName;
            HostDomain       = profile.HostDomain;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            // A profile counts as connected when it has an avatar. With a null or empty avatar,
            // IsConnected is false, so IsEditing starts true and the form opens ready for input.
            IsConnected      = profile.Avatar.IsNotNullOrEmpty();
            IsEditing        = !IsConnected ;
            // Edit, Cancel and Disconnect are enabled only while IsConnected is true, so none of
            // them can run until a profile with an avatar is loaded or Connect succeeds.
            var isConnected = this.WhenAnyValue(x => x.IsConnected);

            Edit = ReactiveCommand.Create(OnEdit, isConnected);
            Cancel = ReactiveCommand.Create(OnCancel, isConnected);
            // Connect is enabled only while the latest ValidationResult is valid, that is, while
            // both the host domain rule and the token rule below pass.
            var isValid = this.WhenAnyValue(x => x.ValidationResult).Select(x => x.IsValid);

            Connect    = ReactiveCommand.CreateFromTask(OnConnect, isValid);
            // A failed authentication is shown as an error dialog and does not propagate out of
            // the command.
            Connect.ThrownExceptions.Subscribe(dialogService.ShowError);

            Disconnect = ReactiveCommand.Create(OnDisconnect, isConnected);
            Disconnect.ThrownExceptions.Subscribe(dialogService.ShowError);

            EnableAllProperties();
        }

        public string HostDomain
        {
            get => _hostDomain;
            set => this.RaiseAndSetIfChanged(ref _hostDomain, value);
        }

        [NotValidated]
        public bool IsEditing
        {
            get => _isEditing;
            set => this.RaiseAndSetIfChanged(ref _isEditing, value);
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
            // Any assignment first disposes the SecureString held until now, so other code must
            // not keep using an instance after it has been replaced here.
            set
            {
                _personalAccessToken?.Dispose();
                this.RaiseAndSetIfChanged(ref _personalAccessToken, value);
            }
        }

        [NotValidated]
        public GitProvider Provider { get; }

        public string Avatar
        {
            get => _avatar;
            set => this.RaiseAndSetIfChanged(ref _avatar, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Connect { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Disconnect { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Edit { get; }

        [NotValidated]
        public bool IsConnected
        {
            get => _isConnected;
            set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        public string ProviderName => Provider.GetDescription();

        public string UserName
        {
            get => _userName;
            set => this.RaiseAndSetIfChanged(ref _userName, value);
        }

        protected override void Dispose(bool disposing)
        {
            // The token is disposed before the base class tears down.
            PersonalAccessToken?.Dispose();
            base.Dispose(disposing);
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await TheValidator.ValidateAsync(this);
        }

        private GitHostProfile GetAuthenticationProfileOrDefault()
        {
            // Returns the stored credentials; the default-profile factory runs only when the team
            // service has none for this provider.
            var credentials = _teamService.GetCredentials(Provider);
            return credentials.ValueOr(() => Provider.CreateDefaultProfile());
        }

        private void OnCancel()
        {
            // Discards unsaved edits by reloading every field, including HostDomain, from the
            // stored profile, which also recomputes IsConnected from the stored avatar.
            var profile      = GetAuthenticationProfileOrDefault();
            Avatar           = profile.Avatar;
            HostDomain       = profile.HostDomain;
            UserName         = profile.UserName;
            PersonalAccessToken = profile.PersonalAccessToken.ConvertToSecureString();
            IsConnected      = profile.Avatar.IsNotNullOrEmpty();
            IsEditing        = false;
        }

        private async Task OnConnect()
        {
            // The using block releases the busy cursor even when authentication throws, and in
            // that case none of the properties below change.
            using (ShowBusyCursor())
            {
                var profile = GetAuthenticationProfileOrDefault();
                profile.HostDomain       = HostDomain;
                // The profile sent to the team service carries the host domain typed in the form,
                // not the stored one, and the token as a plain string.
                profile.PersonalAccessToken = PersonalAccessToken.ConvertToUnsecureString();
                // The profile the service returns replaces the local one, so the token, avatar and
                // user name shown afterwards come from that result.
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
            Avatar              = string.Empty;
            HostDomain          = string.Empty;
            UserName            = string.Empty;
            // A null token and the empty HostDomain both fail validation, so Connect stays
            // disabled until both fields are filled in again.
            PersonalAccessToken = null;
            IsConnected         = false;
            IsEditing           = true;
        }

        private void OnEdit()
        {
            IsEditing = true;
        }

        /// <summary>
        /// The token rule fails both for a null token and for an empty SecureString.
        /// </summary>
        private class Validator : AbstractValidator<AdvancedGitAuthenticationViewModel>
        {
            public Validator()
            {
                // A null or empty host domain blocks Connect.
                RuleFor(x => x.HostDomain)
                    .NotEmpty()
                    .WithMessage("You must specify a valid host domain.");

                RuleFor(x => x.PersonalAccessToken)
                    .Must(x => x != null && x.Length != 0)
                    .WithMessage("You must specify a valid Personal Access Token.");
            }
        }
    }
}
