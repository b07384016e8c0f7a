/*
 * Presents one automation webhook as a tile, with display fields and Delete and Update commands.
 * Delete awaits the webhook service's delete and hands the Result to the message service so that
 * any errors are shown. Update opens the update dialog through the dialog service and returns that
 * dialog's bool? result. The webhook is fixed at construction, and the display properties read
 * straight from it.
 */
using System.Reactive;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using EnsureThat;
using ReactiveUI;
using System;
using FluentResults;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class WebhookTileViewModel : ReactiveObject
    {
        private readonly IAutomationWebhookService _webhookService;
        private readonly IMessageService _messageService;

        public WebhookTileViewModel(
            AutomationWebhook webhook,
            IAutomationWebhookService webhookService,
            IDialogService dialogService,
            IMessageService messageService)
        {
            _webhookService = Ensure.Any.IsNotNull(webhookService);
            // The dialog service is checked but not stored; only the Update lambda captures it.
            Ensure.Any.IsNotNull(dialogService);
            _messageService = Ensure.Any.IsNotNull(messageService);
            Webhook = Ensure.Any.IsNotNull(webhook, nameof(webhook));
            Delete = ReactiveCommand.CreateFromTask(OnDelete);
            Update = ReactiveCommand.Create(() => dialogService.ShowUpdateWebhookDialog(webhook));
        }

        private async Task OnDelete()
        {
            Result result = await _webhookService.DeleteAsync(Webhook);
            // Failures come back as a Result rather than an exception and are shown to the user
            // here.
            _messageService.ShowErrorsIfAny(result);
        }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        /// <summary>
        /// The invariant culture keeps the "G" format the same under any user locale, and a missing
        /// expiry shows as "unknown".
        /// </summary>
        public string ExpiryTime => Webhook.ExpiresOn?.ToString("G", System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";

        /// <summary>
        /// These properties read through to Webhook on each access and raise no change notification
        /// of their own.
        /// </summary>
        public bool IsEnabled => Webhook.IsEnabled;

        public string Name => Webhook.Name;

        public ReactiveCommand<Unit, bool?> Update { get; }

        public AutomationWebhook Webhook { get; }
    }
}
