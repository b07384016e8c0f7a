/*
 * Builds a tree node for one automation account, whose children are resource collection view
 * models kept in a source cache keyed by name. A filtered view of that cache, holding only visible
 * children, is bound on the main thread and exposed as Children. The same filtered count, combined
 * with the search flags, decides this node's visibility and expansion while a search runs. The
 * unfiltered cache also feeds a throttled summary of the children's sync statuses. A disabled
 * account gets no children. Commands enable, disable, collapse and update license keys through the
 * account service. Search walks down into every child, and the resulting visibility changes flow
 * back through the filter.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using FluentResults;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using System.Text;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class AutomationAccountViewModel : ResourceViewModel
    {
        #region Private fields

        /// <summary>
        /// Keyed by each child's Name, so adding a child whose name is already present replaces the
        /// existing one.
        /// </summary>
        private readonly SourceCache<ResourceViewModel, string> _sourceCache;
        private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        private readonly ObservableAsPropertyHelper<bool> _isActive;
        private readonly SubscriptionViewModel _parent;
        private readonly CompositeDisposable _cleanUp;

        private readonly IAutomationAccountService _accountService;

        private bool _isSearching;
        private bool _isMatch;

        private const string DisabledToolTip = "Synchronization with Azure has been disabled.";
        #endregion

        public AutomationAccountViewModel(SubscriptionViewModel parent,
                                          AutomationAccount account,
                                          IAutomationAccountService accountService,
                                          IAzureService azureService,
                                          IMessageService messageService,
                                          IViewModelFactory viewModelFactory)
            : base(account.Name, messageService)
        {
            Account = EnsureThat.Ensure.Any.IsNotNull(account);
            _accountService = EnsureThat.Ensure.Any.IsNotNull(accountService);
            AzureService = EnsureThat.Ensure.Any.IsNotNull(azureService);
            _parent = EnsureThat.Ensure.Any.IsNotNull(parent);

            // Is the account enabled?
            IsEnabled = !account.IsDisabled;
            // Only a disabled account shows a tooltip.
            ToolTip = IsEnabled ? string.Empty : DisabledToolTip;

            _isConnected = azureService
                            .IsConnectedObservable
                            .ToProperty(this, x => x.IsConnected, false, RxApp.MainThreadScheduler);

            // Observable.Return emits once, so Enable is usable only if the account was disabled
            // when the node was built, and Disable only if it was enabled.
            IObservable<bool> canEnable = Observable.Return(!IsEnabled);

            Enable = ReactiveCommand.CreateFromTask(OnEnableAsync, canEnable);

            IObservable<bool> canDisable = Observable.Return(IsEnabled);

            Disable = ReactiveCommand.CreateFromTask(OnDisableAsync, canDisable);

            // Unlike Enable and Disable, these commands follow later changes to IsEnabled.
            var canExecuteObs = this.WhenAnyValue(x => x.IsEnabled);
            UpdateLicenseKeys = ReactiveCommand.CreateFromTask(UpdateLicenseKeysAsync, canExecuteObs);
            CollapseAll = ReactiveCommand.Create(Collapse, canExecuteObs);

            // Compares ids, so a different object that stands for the same account still counts as
            // active.
            _isActive = this.WhenAnyValue(vm => vm.AzureService.ActiveAutomationAccount)
                                    .Select(a => a?.Id == Account.Id)
                                    .ToProperty(this, x => x.IsActive);

            // Set source cache.
            _sourceCache = new SourceCache<ResourceViewModel, string>(x => x.Name);

            // AutoRefresh re-runs the filter whenever a child's IsVisible changes, so a child
            // hidden by its own search drops out of the filtered cache.
            var filteredCache = _sourceCache.Connect(suppressEmptyChangeSets: true)
                                            .AutoRefresh(x => x.IsVisible)
                                            .Filter(x => x.IsVisible)
                                            .AsObservableCache();

            // Children exposes this collection, updated on the main thread.
            var childrenSubscription = filteredCache
                                   .Connect()
                                   .ObserveOn(RxApp.MainThreadScheduler)
                                   .Bind(out _visible)
                                   .Subscribe();

            // While searching, the node expands only if some child stays visible, and stays
            // visible if its own name matches or it has a visible child. For example, if the name
            // does not match but one collection still matches, the count is 1, so the node is
            // expanded and shown. With no search the node is always shown and its expansion is
            // left alone. The count is throttled by 500 ms.
            var searchSubscription = this.WhenAnyValue(x => x.IsSearching, x => x.IsMatch, (isSearching, isMatch) => (isSearching, isMatch))
                                         .CombineLatest(filteredCache.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)),
                                                        (state, count) => (state.isSearching, state.isMatch, hasChildren: count != 0))
                                         .ObserveOn(RxApp.MainThreadScheduler)
                                         .Subscribe(x =>
                                          {
                                              if (x.isSearching)
                                              {
                                                  IsExpanded = x.hasChildren;
                                                  IsVisible = x.isMatch || x.hasChildren;
                                              }
                                              else
                                              {
                                                  IsVisible = true;
                                              }
                                          });

            // Uses the unfiltered cache, so hidden children still count toward the status. Any
            // child's SyncStatus change recomputes the summary from the whole collection after a
            // 500 ms throttle.
            var statusSubscription = _sourceCache.Connect()
                                                 .AutoRefresh(x => x.SyncStatus)
                                                 .ToCollection()
                                                 .Throttle(TimeSpan.FromMilliseconds(500))
                                                 .Select(x => x.ResourceStatus())
                                                 .ObserveOnMainThread()
                                                 .BindTo(this, x => x.SyncStatus);

            // Disposables.
            _cleanUp = new CompositeDisposable(_sourceCache, _isActive, _isConnected, filteredCache,
                                               childrenSubscription, searchSubscription, statusSubscription);

            // A disabled account returns with an empty cache, so Children stays empty and during a
            // search only its own name can make it visible.
            if (!IsEnabled)
            {
                // If the account is disabled we don't have to populate the account.
                return;
            }

            // Add in sub nodes.
            _sourceCache.AddOrUpdate(new ResourceViewModel[]
            {
                viewModelFactory.AutomationCertificateCollectionViewModel(Account),
                viewModelFactory.AutomationConnectionCollectionViewModel(Account),
                viewModelFactory.AutomationCredentialCollectionViewModel(Account),
                viewModelFactory.AutomationRunbookCollectionViewModel(_parent, Account),
                viewModelFactory.AutomationScheduleCollectionViewModel(Account),
                viewModelFactory.AutomationVariableCollectionViewModel(Account)
            });
        }

        private IAzureService AzureService { get; }

        public AutomationAccount Account { get; }

        public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

        public ReactiveCommand<Unit, Unit> CollapseAll { get; }

        public ReactiveCommand<Unit, Unit> Disable { get; }

        public ReactiveCommand<Unit, Unit> Enable { get; }

        public bool IsActive => _isActive.Value;

        public bool IsConnected => _isConnected.Value;

        public bool IsSearching
        {
            get => _isSearching;
            set => this.RaiseAndSetIfChanged(ref _isSearching, value);
        }

        public Subscription Subscription => Account.Subscription;

        public string ToolTip { get; }

        public ReactiveCommand<Unit, Unit> UpdateLicenseKeys { get; }

        private bool IsMatch
        {
            get => _isMatch;
            set => this.RaiseAndSetIfChanged(ref _isMatch, value);
        }

        /// <summary>
        /// Sets IsExpanded on every direct child, hidden ones included, but does not call their
        /// Collapse, so deeper nodes keep their state.
        /// </summary>
        public override void Collapse()
        {
            foreach (var child in _sourceCache.Items)
            {
                child.IsExpanded = false;
            }

            IsExpanded = false;
        }

        /// <summary>
        /// Empty text ends the search; IsMatch keeps its old value but is ignored while IsSearching
        /// is false.
        /// </summary>
        public override void Search(string searchText, TextSearchOptions options)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                IsSearching = false;
            }
            else
            {
                IsSearching = true;
                IsMatch = Name.IsMatch(searchText, options);
            }

            // Every child is searched, hidden ones too, so children that were filtered out can
            // reappear.
            foreach (var child in _sourceCache.Items)
            {
                child.Search(searchText, options);
            }
        }

        public void Select(ResourceViewModel resource) => _parent.Select(resource);

        /// <summary>
        /// Reports the outcome through ShowInfo in four cases: nothing changed; only successes;
        /// only errors; or both, with successes first and a blank line before the errors. For
        /// example, two successes and one error give the updated header with two lines, a blank
        /// line, then the not-updated header with one line.
        /// </summary>
        public async Task UpdateLicenseKeysAsync()
        {
            ApplicationStatus.IsBusy();

            Result result = await _accountService.UpdateLicenseKeysAsync(Account);

            // An empty result with no successes and no errors means no connection needed an
            // update.
            if (result.Errors.Count == 0 && result.Successes.Count == 0)
            {
                ShowInfo("There were no connections that required updates.");
                return;
            }

            var message = new StringBuilder();
            if (result.Successes.Count != 0)
            {
                message.AppendLine("The following connections were updated:");

                foreach (ISuccess piece in result.Successes)
                {
                    message.AppendLine($"- {piece.Message}");
                }

                // With no errors, the message stops after the success list.
                if (result.Errors.Count == 0)
                {
                    ShowInfo(message.ToString());
                    return;
                }

                message.AppendLine();
            }

            // Reached when there are errors; if there were successes, the error list follows the
            // blank line added above.
            message.AppendLine("The following connections were not updated:");

            foreach (IError piece in result.Errors)
            {
                message.AppendLine($"- {piece.Message}");
            }

            ShowInfo(message.ToString());
        }

        /// <summary>
        /// Errors returned by the service are shown; a successful result displays nothing.
        /// </summary>
        private async Task OnDisableAsync() => ShowErrorsIfAny(await _accountService.DisableAsync(Account));

        private async Task OnEnableAsync() => ShowErrorsIfAny(await _accountService.EnableAsync(Account));
    }
}
