/*
 * Builds the Certificates node of an automation account's resource tree. Certificates for the
 * account that pass IsAvailable are wrapped in child view models, filtered by the latest search
 * predicate, sorted by name and bound to Children on the main thread. Two more subscriptions drive
 * the node's own state: one hides or expands the node during a search depending on whether any
 * child matches, and the other rolls the children's sync statuses up into this node's SyncStatus.
 * All the caches and subscriptions are held together and released by Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public class AutomationCertificateCollectionViewModel : ResourceViewModel, IEnableDropping, IDisposable
    {
        /// <summary>
        /// Holds the sorted, filtered children; it is filled only through the Bind call in the
        /// constructor and is updated on the main thread.
        /// </summary>
        readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
        /// <summary>
        /// Carries the current filter predicate; each call to Search pushes a new one, and the row
        /// cache re-filters every child against it.
        /// </summary>
        readonly Subject<Func<ResourceViewModel, bool>> _searchObservable = new Subject<Func<ResourceViewModel, bool>>();

        private readonly IViewModelFactory _viewModelFactory;
        private readonly CompositeDisposable _cleanUp;

        public AutomationCertificateCollectionViewModel(AutomationAccount account,
            IAutomationCertificateService certificateService,
            IDocumentManager documentManager,
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) 
            : base("Certificates", messageService)
        {
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
            Account = EnsureArg.IsNotNull(account, nameof(account));
            _dialogService = Ensure.Any.IsNotNull(dialogService);
            Ensure.Any.IsNotNull(certificateService);
            Create = ReactiveCommand.Create(OnCreate);

            // Children are keyed by Name, and DisposeMany disposes each child view model when it
            // leaves the cache.
            var source = certificateService.Connect(c => c.AccountId == account.Id && c.IsAvailable())
                .Transform(c => new AutomationCertificateViewModel(c, certificateService, documentManager, dialogService, fileService, messageService))
                .ChangeKey(x => x.Name)
                .DisposeMany()
                .AsObservableCache();

            var rows = source.Connect()
                .Filter(_searchObservable)
                .Transform(x => (ResourceViewModel)x)
                .AsObservableCache();

            var copy = rows.Connect()
                .Sort(SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _visible)
                .Subscribe();

            // Combines the search flag with the row count, throttled to 500 ms; CombineLatest
            // waits until both have emitted. For example, searching with 0 matching rows gives
            // (true, false), so the node is hidden and collapsed. With no search, the node stays
            // visible whatever the count.
            var countChanged = this.WhenAnyValue(x => x.IsSearching)
                .CombineLatest(rows.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)))
                .Select(x => (x.Item1, x.Item2 != 0))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (x.Item1)
                    {
                        IsExpanded = IsVisible = x.Item2;
                    }
                    else
                    {
                        IsVisible = true;
                    }
                });

            // AutoRefresh re-emits whenever a child's SyncStatus changes. The throttled snapshot
            // of all children is then folded through ResourceStatus into this node's SyncStatus.
            var closure = source.Connect()
                .AutoRefresh(x => x.SyncStatus)
                .ToCollection()
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(x => x.ResourceStatus())
                .ObserveOnMainThread()
                .BindTo(this, x => x.SyncStatus);

            // Seeds an accept-all predicate. The filter passes nothing until it receives a
            // predicate, so without this the node would show no children before the first search.
            _searchObservable.OnNext(_ => true);
            _cleanUp = new CompositeDisposable(source, rows, copy, countChanged, closure);
        }
        private bool _isSearching;
        public bool IsSearching
        {
            get
            {
                return _isSearching;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isSearching, value);
            }
        }

        public AutomationAccount Account { get; }

        public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

        public override void Search(string searchText, TextSearchOptions options)
        {
            // Any non-empty text counts as searching, which makes the node's visibility depend on
            // the number of matches.
            IsSearching = !string.IsNullOrEmpty(searchText);

            _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
        }

        public ReactiveCommand<Unit,Unit> Create { get; }
        private readonly IDialogService _dialogService;

        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        private static void Merge(AutomationCertificate existing, AutomationCertificate copy)
        {
            copy.Id = existing.Id;
            copy.CloudCreatedOn = existing.CloudCreatedOn;
            copy.CloudLastModifiedOn = existing.CloudLastModifiedOn;
            copy.SyncStatus = SyncStatus.Synchronized;
        }

        private void OnCreate()
        {
            // The dialog view model is disposed once ShowDialog returns.
            using (AddCertificateAssetViewModel certificateViewModel = _viewModelFactory.AddAutomationCertificateViewModel(Account))
            {
                _dialogService.ShowDialog(certificateViewModel);
            }
        }
    }
}
