/*
 * Shows the overview fields of one runbook for display. Whenever Runbook is set to a non-null
 * value, a subscription copies the account, subscription, timestamp, state, type, name and tags
 * into bindable properties on the main thread. Tags pass through a SourceList that is bound once
 * to the read-only Tags collection. Refresh reloads the runbook from the service by account and
 * name, and the same subscription then updates the fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class AutomationRunbookDetailsViewModel : GroupViewModel
{
    /// <summary>
    /// Mutable source behind Tags; only the Runbook subscription edits it.
    /// </summary>
    private readonly SourceList<RunbookTag> _tags = new();
    private readonly IAutomationRunbookService _runbookService;
    private string _automationAccountName = string.Empty;
    private string _lastModified = string.Empty;
    private string _location = string.Empty;
    private string _resourceGroupName = string.Empty;
    private AutomationRunbook? _runbook;
    private string _runbookName = string.Empty;
    private AutomationRunbookType? _runbookType;
    private AutomationRunbookState? _state;
    private string _subscriptionName = string.Empty;

    public AutomationRunbookDetailsViewModel(AutomationRunbook runbookAsset, IAutomationRunbookService runbookService, IMessageService messageService) : base(messageService, "Runbook Overview")
    {
        Runbook = Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));
        _runbookService = Ensure.Any.IsNotNull(runbookService, nameof(runbookService));

        Icon = Glyphs.RunbookLarge;

        // WhenAnyValue also emits the value already assigned above, so the fields fill on
        // construction. WhereNotNull keeps the previous values when Runbook becomes null.
        this.WhenAnyValue(x => x.Runbook)
            .WhereNotNull()
            .ObserveOnMainThread()
            .Subscribe(rb =>
            {
                AutomationAccountName = rb.Account.Name;
                Location = rb.Account.Location;
                ResourceGroupName = rb.Account.ResourceGroupName;
                SubscriptionName = rb.Account.Subscription.Name;
                // The "g" format gives the short date and short time in local time; a missing
                // timestamp shows as empty.
                LastModified = rb.CloudLastModifiedOn.HasValue ? $"{rb.CloudLastModifiedOn.Value.ToLocalTime():g}" : string.Empty;
                State = rb.State;
                RunbookName = rb.Name;
                RunbookType = rb.RunbookType;
                // Clear and AddRange run in one edit, so the bound list gets a single change set
                // instead of a cleared state followed by a refill.
                _tags.Edit(x =>
                {
                    x.Clear();
                    x.AddRange(rb.Tags.Select(x => new RunbookTag(x.Key, x.Value)));
                });
            });

        // Tags is bound once here; later runbook changes update it only through _tags.
        _tags.Connect()
             .ObserveOnMainThread()
             .Bind(out var tags)
             .Subscribe();

        Tags = tags;
    }

    public string AutomationAccountName
    {
        get => _automationAccountName;
        set => this.RaiseAndSetIfChanged(ref _automationAccountName, value);
    }

    public string LastModified
    {
        get => _lastModified;
        set => this.RaiseAndSetIfChanged(ref _lastModified, value);
    }

    public string Location
    {
        get => _location;
        set => this.RaiseAndSetIfChanged(ref _location, value);
    }

    public string ResourceGroupName
    {
        get => _resourceGroupName;
        set => this.RaiseAndSetIfChanged(ref _resourceGroupName, value);
    }

    public AutomationRunbook? Runbook
    {
        get => _runbook;
        set => this.RaiseAndSetIfChanged(ref _runbook, value);
    }

    public string RunbookName
    {
        get => _runbookName;
        set => this.RaiseAndSetIfChanged(ref _runbookName, value);
    }

    public AutomationRunbookType? RunbookType
    {
        get => _runbookType;
        set => this.RaiseAndSetIfChanged(ref _runbookType, value);
    }

    public AutomationRunbookState? State
    {
        get => _state;
        set => this.RaiseAndSetIfChanged(ref _state, value);
    }

    public string SubscriptionName
    {
        get => _subscriptionName;
        set => this.RaiseAndSetIfChanged(ref _subscriptionName, value);
    }

    public ReadOnlyObservableCollection<RunbookTag> Tags { get; }

    public void Refresh()
    {
        if (Runbook is null)
        {
            return;
        }

        // If FindByName returns null, Runbook becomes null and the shown fields keep their last
        // values. Later calls then return early at the null check.
        Runbook = _runbookService.FindByName(Runbook.Account, Runbook.Name);
    }
}
