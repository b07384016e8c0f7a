/*
 * Edits a webhook for one runbook: it either creates a new webhook from a given URI or loads an
 * existing one, then saves it through the webhook service. Both public constructors run the
 * private one first, which stores the runbook and service, creates the copy-URL command and splits
 * validation errors into webhook-property and parameter flags. Each public constructor then sets
 * its starting values with change notifications suppressed. Only the new-webhook path watches the
 * name for uniqueness. DoValidate checks the whole view model against a shared validator, and
 * DoSave copies the edited values onto the webhook before calling the service.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.Cloud;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddOrUpdateWebhookViewModel : RunbookJobViewModelBase
    {
        #region Private fields

        /// <summary>
        /// One validator instance is shared by every instance, and DoValidate passes it the view
        /// model itself.
        /// </summary>
        private static readonly CreateOrUpdateWebhookValidator Validator = new CreateOrUpdateWebhookValidator();

        /// <summary>
        /// Holds only the name-uniqueness subscription, which Dispose releases.
        /// </summary>
        private readonly CompositeDisposable _cleanup = new CompositeDisposable();
        private readonly IAutomationWebhookService _webhookService;

        private string _webhookName = string.Empty;
        private string _uri = string.Empty;
        private string _runOn = string.Empty;

        private bool _hasInvalidParameters;
        private bool _hasInvalidWebhookProperties;
        private bool _isEnabled;
        private bool _isNameUnique;

        private DateTime? _expiryTime;
        #endregion

        /// <summary>
        /// Used for a new webhook: no parameter values are passed on, and the given URI's absolute
        /// form becomes Uri.
        /// </summary>
        public AddOrUpdateWebhookViewModel(AutomationRunbook runbook,
                                           IAutomationWebhookService webhookService,
                                           IMessageService messageService,
                                           Uri uri)
            : this(runbook, webhookService, messageService, (IReadOnlyDictionary<string, string>?)null)
        {
            // The defaults are an expiry one year after the current UTC time passed through
            // ToNearestMinute, enabled, and "Azure"; they are assigned without raising
            // PropertyChanged.
            using (SuppressChangeNotifications())
            {
                WebhookName = string.Empty;
                Uri = uri.AbsoluteUri;
                ExpiryTime = DateTime.UtcNow.ToNearestMinute().AddYears(1);
                IsExpired = false;
                IsEnabled = true;
                RunOn = "Azure";
            }

            // Only non-empty names are checked, so clearing the name keeps the last result, and
            // StartWith(true) reports the name as unique before anything is typed.
            this.WhenAnyValue(x => x.WebhookName)
                .Where(x => x.IsNotNullOrEmpty())
                .Select(name => webhookService.IsWebhookNameUnique(runbook, name))
                .StartWith(true)
                .BindTo(this, x => x.IsNameUnique)
                .DisposeWith(_cleanup);
        }

        /// <summary>
        /// Used for an existing webhook: its stored parameters become the starting parameter
        /// values.
        /// </summary>
        public AddOrUpdateWebhookViewModel(AutomationRunbook runbook,
                                           IAutomationWebhookService webhookService,
                                           IMessageService messageService,
                                           AutomationWebhook webhook)
            : this(runbook, webhookService, messageService, webhook.Parameters)
        {
            Runbook = EnsureThat.EnsureArg.IsNotNull(runbook, nameof(runbook));

            using (SuppressChangeNotifications())
            {
                // Once Webhook is set, IsNewWebhook is false and DoSave updates this instance
                // instead of creating a new one.
                Webhook = webhook;

                WebhookName = webhook.Name ?? string.Empty;
                // When the webhook has no ExpiresOn, the new-webhook default of one year ahead is
                // used.
                ExpiryTime = (webhook.ExpiresOn?.UtcDateTime) ?? DateTime.UtcNow.ToNearestMinute().AddYears(1);
                IsEnabled = webhook.IsEnabled;
                // The expiry is compared with the current UTC time, so for example an expiry of
                // yesterday marks the webhook as expired.
                IsExpired = ExpiryTime is { } expiry && expiry < DateTimeOffset.UtcNow;
                RunOn = webhook.RunOn.IfNullOrEmpty("Azure");
            }
        }

        private AddOrUpdateWebhookViewModel(AutomationRunbook runbook,
                                            IAutomationWebhookService webhookService,
                                            IMessageService messageService,
                                            IReadOnlyDictionary<string, string>? parameterValues = null)
            : base(runbook.Parameters, messageService, parameterValues)
        {
            Runbook = EnsureThat.EnsureArg.IsNotNull(runbook, nameof(runbook));
            _webhookService = EnsureThat.EnsureArg.IsNotNull(webhookService, nameof(webhookService));

            CopyWebhookUrl = ReactiveCommand.Create(() => System.Windows.Clipboard.SetText(Uri));

            // Errors whose CustomState is this view model set HasInvalidWebhookProperties, and
            // every other error sets HasInvalidParameters, so one error never raises both flags.
            this.WhenAnyValue(x => x.ValidationResult)
                                    .Select(validationResult => validationResult.Errors.Any(x => x.CustomState == this))
                                    .BindTo(this, x => x.HasInvalidWebhookProperties);

            this.WhenAnyValue(x => x.ValidationResult)
                .Select(validationResult => validationResult.Errors.Any(x => x.CustomState != this))
                .BindTo(this, x => x.HasInvalidParameters);
        }

        protected AutomationRunbook Runbook { get; }

        #region Public Properties

        [NoChangeTracking]
        public bool HasInvalidParameters
        {
            get => _hasInvalidParameters;
            set => this.RaiseAndSetIfChanged(ref _hasInvalidParameters, value);
        }

        [NoChangeTracking]
        public bool HasInvalidWebhookProperties
        {
            get => _hasInvalidWebhookProperties;
            set => this.RaiseAndSetIfChanged(ref _hasInvalidWebhookProperties, value);
        }

        [NoChangeTracking]
        public AutomationWebhook Webhook { get; private set; } = null!;

        [NoChangeTracking]
        public ICommand CopyWebhookUrl { get; }

        public bool IsExpired { get; }

        public DateTime? ExpiryTime
        {
            get => _expiryTime;
            set => this.RaiseAndSetIfChanged(ref _expiryTime, value);
        }

        /// <summary>
        /// The service is asked again on every read; nothing is cached.
        /// </summary>
        [NoChangeTracking]
        public IEnumerable<string> Hosts => _webhookService.ListsHosts(Runbook);

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        /// <summary>
        /// True until DoSave creates a webhook for a new entry.
        /// </summary>
        [NoChangeTracking]
        public bool IsNewWebhook => Webhook == null;

        [NoChangeTracking]
        public bool IsNameUnique
        {
            get => _isNameUnique;
            set => this.RaiseAndSetIfChanged(ref _isNameUnique, value);
        }

        public string RunOn
        {
            get => _runOn;
            set => this.RaiseAndSetIfChanged(ref _runOn, value);
        }

        public string Uri
        {
            get => _uri;
            set => this.RaiseAndSetIfChanged(ref _uri, value);
        }

        public string WebhookName
        {
            get => _webhookName;
            set => this.RaiseAndSetIfChanged(ref _webhookName, value);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            _cleanup.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// A new webhook is created from the runbook only on the first save; later saves reuse it.
        /// </summary>
        protected override async Task DoSave()
        {
            if (Webhook == null)
            {
                Webhook = Runbook.NewWebhook(WebhookName, Uri);
            }

            // ExpiryTime must have a value here; SpecifyKind marks it as UTC without shifting the
            // clock time.
            Webhook.ExpiresOn = DateTime.SpecifyKind(ExpiryTime!.Value, DateTimeKind.Utc);
            Webhook.RunbookName = Runbook.Name!;
            Webhook.IsEnabled = IsEnabled;
            Webhook.RunOn = RunOn;

            // Clearing before AddRange makes sure parameters that were removed in the editor do
            // not remain on the webhook.
            Webhook.Parameters.Clear();
            Webhook.Parameters.AddRange(ParameterValues);

            Result = await _webhookService.CreateOrUpdateAsync(Webhook);
        }

        /// <summary>
        /// Validates the view model itself, not the webhook.
        /// </summary>
        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }
    }
}
