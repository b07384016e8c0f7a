/*
 * Builds the "Connections" tree node for one automation account. It subscribes to the connection
 * service's live set of connections and keeps only those that belong to this account and are
 * available. Each one is wrapped in an AutomationConnectionViewModel keyed by name, and the node
 * exposes a filtered, name-sorted child collection. A subject holds the current search predicate:
 * Search pushes a new predicate, which refilters the children and, together with IsSearching,
 * decides whether the node is visible. The node's own sync status is computed from every child,
 * whatever the filter, and Dispose tears down each pipeline the constructor builds.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AutomationConnectionCollectionViewModel : ResourceViewModel, IEnableDropping, IDisposable
    {
        private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
        private readonly IAutomationConnectionService _connectionService;
        private readonly ObservableAsPropertyHelper<bool> _isConnected;

        private readonly IViewModelFactory _viewModelFactory;
        private readonly IDialogService _dialogService;
        private readonly CompositeDisposable _cleanUp;
        private readonly AutomationAccount _account;
        /// <summary>
        /// Current search predicate feeding the child filter; the constructor seeds it with a
        /// match-all predicate so every connection is listed before any search runs.
        /// </summary>
        private readonly Subject<Func<ResourceViewModel, bool>> _searchFilter = new();
        private bool _isSearching;

        public AutomationConnectionCollectionViewModel(
            AutomationAccount account,
            IAutomationConnectionService connectionService,
            IDocumentManager documentManager,
            IDialogService dialogService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) : base("Connections", messageService)
        {
            _account = Ensure.Any.IsNotNull(account);
            _dialogService = Ensure.Any.IsNotNull(dialogService);
            _connectionService = Ensure.Any.IsNotNull(connectionService);
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

            // IsConnected mirrors the service's connection-state stream and reads false until that
            // stream first emits.
            _isConnected = connectionService
                .ConnectionStateChanged
                .ToProperty(this, x => x.IsConnected, initialValue: false);

            Create = ReactiveCommand.Create(OnCreate);

            var canUpdateLicenseKeys = this
                .WhenAnyValue(x => x.IsConnected);

            // Gated on IsConnected, so the command disables itself whenever the service reports a
            // disconnect.
            UpdateLicenseKeys = ReactiveCommand.CreateFromTask(OnUpdateLicenseKeysAsync, canUpdateLicenseKeys);

            // The source cache of child view models, re-keyed by Name so that Name acts as each
            // child's identity; DisposeMany disposes a child view model when it leaves the cache
            // or the cache is torn down.
            var viewModels = connectionService.Connect(c => c.AccountId == account.Id && c.IsAvailable())
                .Transform(
                    c => new AutomationConnectionViewModel(c, connectionService, documentManager, dialogService, messageService, viewModelFactory))
                .ChangeKey(x => x.Name)
                .DisposeMany()
                .AsObservableCache();

            // Second cache holding only the children the latest search predicate accepts, upcast
            // to the base type that Children exposes.
            var toDisplay = viewModels
                .Connect()
                .Filter(_searchFilter)
                .Transform(x => (ResourceViewModel)x)
                .AsObservableCache();

            // The node is visible whenever no search is active; during a search it is visible only
            // if at least one child matches, so a search with zero matches hides it.
            var isVisibleBinding = this.WhenAnyValue(x => x.IsSearching)
                .CombineLatest(toDisplay.CountChanged, (isSearching, count) =>
                    !isSearching || count > 0)
                .BindTo(this, x => x.IsVisible);

            // Sorted ascending by name; a batch of more than 100 changes is applied as a reset
            // instead of item by item, and binding happens on the main thread because the
            // collection feeds the UI.
            var visible = toDisplay.Connect()
                .Sort(
                    comparer: SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name),
                    resetThreshold: 100)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _visible)
                .Subscribe();

            // We only care about the status of the actual connections, not in their
            // position in the hierarchy.
            var statusChange = viewModels
                .Connect()
                .AutoRefresh(x => x.SyncStatus)
                .ToCollection()
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(x => x.ResourceStatus())
                .ObserveOnMainThread()
                .BindTo(this, x => x.SyncStatus);

            // Must follow the Filter setup above, otherwise the first predicate would be pushed
            // before anything is listening for it.
            _searchFilter.OnNext(_ => true);

            // Disposing the caches ends their upstream subscriptions, which also lets DisposeMany
            // dispose every child view model.
            _cleanUp = new CompositeDisposable(
                viewModels,
                toDisplay,
                visible,
                isVisibleBinding,
                statusChange);
        }

        /// <summary>
        /// Sorted, filtered children bound in the constructor; changes arrive on the main thread.
        /// </summary>
        public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

        public ReactiveCommand<Unit, Unit> Create { get; }

        public bool IsConnected => _isConnected.Value;

        public bool IsSearching
        {
            get => _isSearching;
            set => this.RaiseAndSetIfChanged(ref _isSearching, value);
        }

        public ReactiveCommand<Unit, Unit> UpdateLicenseKeys { get; }

        public void Dispose() => _cleanUp.Dispose();

        /// <summary>
        /// A null or empty text clears IsSearching, so the node stays visible even if nothing
        /// matches; the name-match predicate is still pushed and refilters the children.
        /// </summary>
        public override void Search(string? searchText, TextSearchOptions options)
        {
            IsSearching = !string.IsNullOrEmpty(searchText);
            _searchFilter.OnNext(x => x.Name.IsMatch(searchText, options));
        }

        /// <summary>
        /// Copies the cloud identity and cloud timestamps from an existing connection onto a copy
        /// and marks the copy ModifiedOnPrem, so the copy stands as a local edit of the same cloud
        /// resource.
        /// </summary>
        private static void Merge(AutomationConnection existing, AutomationConnection copy)
        {
            copy.Id = existing.Id;
            copy.CloudCreatedOn = existing.CloudCreatedOn;
            copy.CloudLastModifiedOn = existing.CloudLastModifiedOn;
            copy.SyncStatus = SyncStatus.ModifiedOnPrem;
        }

        /// <summary>
        /// The dialog view model is created for this account and disposed when the method exits
        /// after ShowDialog.
        /// </summary>
        private void OnCreate()
        {
            using var item = _viewModelFactory.AddOrUpdateAutomationConnectionViewModel(_account);
            _dialogService.ShowDialog(item);
        }

        /// <summary>
        /// Reports the account-wide license key update as one message: one line when nothing needed
        /// changes, otherwise a list of updated connections, a list of failures, or both separated
        /// by a blank line, e.g. two successes and one error give both sections.
        /// </summary>
        private async Task OnUpdateLicenseKeysAsync()
        {
            ApplicationStatus.IsBusy();

            var result = await _connectionService.UpdateLicenseKeysAsync(_account);

            // Neither list has entries, so nothing was touched.
            if (result.Errors.Count == 0 && result.Successes.Count == 0)
            {
                ShowInfo("There were no connections that required updates.");
                return;
            }

            var builder = new StringBuilder();
            if (result.Successes.Count != 0)
            {
                builder.AppendLine("The following connections were updated:");
                foreach (var success in result.Successes)
                {
                    builder.AppendLine($"- {success.Message}");
                }

                // Successes only: the failure section is skipped entirely.
                if (result.Errors.Count == 0)
                {
                    ShowInfo(builder.ToString());
                    return;
                }

                // Blank line separating the success section from the failure section below.
                builder.AppendLine();
            }

            builder.AppendLine("The following connections were not updated:");
            foreach (var error in result.Errors)
            {
                builder.AppendLine($"- {error.Message}");
            }

            ShowInfo(builder.ToString());
        }

        /// <summary>
        /// Opens the add-or-update dialog for an existing connection and disposes its view model
        /// after ShowDialog.
        /// </summary>
        private void UpdateConnection(AutomationConnection connection)
        {
            using var item = _viewModelFactory.AddOrUpdateAutomationConnectionViewMode(connection);
            _dialogService.ShowDialog(item);
        }
    }
}
