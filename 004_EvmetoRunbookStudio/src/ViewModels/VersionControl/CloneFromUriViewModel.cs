/*
 * Backs the dialog for cloning from an address the user types. The text in Source is throttled,
 * parsed as an absolute URI and pushed into the base class's SourceUri, or set to null when it
 * does not parse. Validation requires a destination and a Source that parses as an absolute URI.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using LibGit2Sharp;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneFromUriViewModel : CloneRepositoryBaseViewModel
    {
        /// <summary>
        /// One static instance shared by every dialog; the rules read only the view model passed
        /// in.
        /// </summary>
        private static readonly CloneFromUriValidator Validator = new();
        private string _source = string.Empty;

        public CloneFromUriViewModel(IDialogService dialogService,
                                     IFileService fileService,
                                     IMessageService messageService,
                                     ITeamService teamService)
            : base(dialogService,
                   fileService,
                   messageService,
                   teamService)
        {
            // Relative text such as team/tools.git fails TryCreate with UriKind.Absolute and
            // yields null, which makes the base path empty.
            this.WhenAnyValue(x => x.Source)
                .ThrottleUserInput()
                .Select(x => Uri.TryCreate(x, UriKind.Absolute, out var uri) ? uri : null)
                .BindTo(this, x => x.SourceUri);
        }

        public string Source
        {
            get => _source;
            set => this.RaiseAndSetIfChanged(ref _source, value);
        }

        protected override async Task<ValidationResult> ValidateAsync()
        {
            return await Validator.ValidateAsync(this);
        }

        private sealed class CloneFromUriValidator : AbstractValidator<CloneFromUriViewModel>
        {
            public CloneFromUriValidator()
            {
                RuleFor(x => x.Destination).NotEmpty().WithMessage("You must specify a location to clone the repository into.");
                // Checks the raw text rather than SourceUri, since SourceUri trails typing through
                // the throttle and may still hold an older value when Clone validates.
                RuleFor(x => x.Source).Must(x => Uri.TryCreate(x, UriKind.Absolute, out _))
                                      .WithMessage("You must specify a valid URI from which to clone the repository.");
            }
        }
    }
}
