/*
 * A list of webhook tiles with a selected item, which may be null, and a command to create a
 * webhook.
 */
#nullable enable

using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IWebhookListViewModel
{
    ReactiveCommand<Unit, Unit> CreateWebhook { get; }
    WebhookTileViewModel? SelectedItem { get; set; }
    ReadOnlyObservableCollection<WebhookTileViewModel> Webhooks { get; }
}
