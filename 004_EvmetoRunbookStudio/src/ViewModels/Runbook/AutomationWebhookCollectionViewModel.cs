using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Holds a list of webhooks attached to an automation runbook
/// </summary>
/// <seealso cref="GroupViewModel" />
/// <seealso cref="IWebhookListViewModel" />
public class AutomationWebhookCollectionViewModel : GroupViewModel, IWebhookListViewModel
{
    private readonly ReadOnlyObservableCollection<WebhookTileViewModel> _webhooks;
    private readonly IAutomationWebhookService _webhookService;
    private readonly IDialogService _dialogService;
    private readonly ObservableAsPropertyHelper<bool> _isConnected;
    private readonly ObservableAsPropertyHelper<int> _count;
    private readonly CompositeDisposable _cleanUp = [];

    private WebhookTileViewModel? _selectedItem;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationWebhookCollectionViewModel" /> class.
    /// </summary>
    /// <param name="runbook">Automation runbook</param>
    /// <param name="webhookService">Webhook service to list webhooks on a runbook</param>
    /// <param name="azureService">Azure service for tracking Azure connection state</param>
    /// <param name="dialogService">Dialog service</param>
    /// <param name="messageService">Message service</param>
    public AutomationWebhookCollectionViewModel(AutomationRunbook runbook, IAutomationWebhookService webhookService, IAzureService azureService, IDialogService dialogService, IMessageService messageService) : base(messageService, "Webhooks")
    {
        _webhookService = Ensure.Any.IsNotNull(webhookService);
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        Runbook = EnsureArg.IsNotNull(runbook, nameof(runbook));

        Icon = Glyphs.WebhookLarge;

        _isConnected = azureService
            .WhenAnyValue(x => x.IsSignedIn)
            .ToProperty(this, x => x.IsConnected)
            .DisposeWith(_cleanUp);

        // The published state is read once here, so the command's availability does not follow
        // later publishing of the runbook.
        var isPublished = Observable.Return(runbook.State.IsPublishedVersionAvailable());

        // Creating a webhook requires both a signed-in session and a published runbook version.
        var canCreate = this
            .WhenAnyValue(x => x.IsConnected)
            .CombineLatest(isPublished, (x, y) => x && y);

        CreateWebhook = ReactiveCommand.CreateFromTask(OnCreateWebhook, canCreate);

        // Publish shares one upstream subscription between the tile list and the count; nothing
        // flows until Connect is called at the end.
        var publishedSource = webhookService.Connect(runbook).Publish();

        // Each webhook becomes a tile sorted by name, bound on the UI thread.
        publishedSource
            .Transform(x => new WebhookTileViewModel(x, webhookService, dialogService, messageService))
            .Sort(SortExpressionComparer<WebhookTileViewModel>.Ascending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _webhooks)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Count tracks the number of webhooks in the shared source and is raised on the UI thread.
        _count = publishedSource
            .ForAggregation()
            .Count()
            .ToProperty(this, x => x.Count, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

        // Keeps the group title in step with the count, for example "Webhooks (3)".
        this.WhenAnyValue(x => x.Count)
            .Select(count => $"Webhooks ({count})")
            .BindTo(this, x => x.DisplayName)
            .DisposeWith(_cleanUp);

        // Connects only after both subscribers are attached, so neither misses the initial items;
        // disposing this connection ends the shared subscription.
        publishedSource.Connect().DisposeWith(_cleanUp);
    }

    /// <summary>
    /// Fetches a webhook URI for the runbook's account first; on failure the errors are shown and
    /// the add dialog is not opened.
    /// </summary>
    private async Task OnCreateWebhook()
    {
        Result<Uri> uriResult = await _webhookService.GetWebhookUriAsync(Runbook.Account);
        if (uriResult.IsFailed)
        {
            _dialogService.ShowError(uriResult.Errors);
            return;
        }

        _dialogService.ShowAddWebhookDialog(Runbook, uriResult.Value);
    }

    /// <summary>
    /// Gets the count of webhooks on this runbook.
    /// </summary>
    public int Count => _count.Value;

    /// <summary>
    ///     Gets a value indicating whether this account is currently connected to Azure.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is connected; otherwise, <c>false</c>.
    /// </value>
    public bool IsConnected => _isConnected.Value;

    /// <summary>
    /// Gets the automation runbook instance.
    /// </summary>
    public AutomationRunbook Runbook { get; }

    /// <summary>
    /// Gets the create webhook command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CreateWebhook { get; }

    /// <summary>
    /// Gets the webhooks attached to this runbook.
    /// </summary>
    public ReadOnlyObservableCollection<WebhookTileViewModel> Webhooks => _webhooks;

    /// <summary>
    /// Gets or sets the selected webhook.
    /// </summary>
    public WebhookTileViewModel? SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // Releases the shared source, the tile binding and the property helpers before base
        // disposal.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }
}
