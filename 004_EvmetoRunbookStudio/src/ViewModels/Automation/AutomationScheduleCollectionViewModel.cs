/*
 * Builds the "Schedules" tree node for one automation account. It takes the schedules of that
 * account that pass IsAvailable from the schedule service, wraps each in a per-schedule view model
 * keyed by name, and narrows them with the current search predicate. It then binds the result,
 * sorted by name, on the main thread as Children. Search pushes a new predicate into a subject.
 * Whether a search is active and how many schedules still match decide the node's visibility and
 * expansion. One sync status is derived from every schedule's status. The constructor's pipelines
 * go into a CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
   public class AutomationScheduleCollectionViewModel : ResourceViewModel, IEnableDropping, IDisposable
   {
      private readonly ReadOnlyObservableCollection<ResourceViewModel> _visible;
      private readonly IAutomationScheduleService _scheduleService;
      private readonly ObservableAsPropertyHelper<bool> _isConnected;
      private readonly IViewModelFactory _viewModelFactory;
      private readonly IDialogService _dialogService;
      private readonly CompositeDisposable _cleanUp;
      private readonly AutomationAccount _account;
      /// <summary>
      /// Feeds the Filter stage of the search cache; each OnNext replaces the predicate applied to
      /// every schedule view model.
      /// </summary>
      private readonly Subject<Func<ResourceViewModel, bool>> _searchObservable = new();
      private bool _isSearching;

      public AutomationScheduleCollectionViewModel(AutomationAccount account,
                                                   IAutomationScheduleService scheduleService,
                                                   IDialogService dialogService,
                                                   IMessageService messageService,
                                                   IViewModelFactory viewModelFactory)
                : base("Schedules", messageService)
      {
         _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
         _scheduleService = Ensure.Any.IsNotNull(scheduleService);
         _dialogService = Ensure.Any.IsNotNull(dialogService);
         _account = Ensure.Any.IsNotNull(account);

         // IsConnected holds the latest value pushed by the service's ConnectionStateChanged
         // stream.
         _isConnected = _scheduleService.ConnectionStateChanged
                                        .ToProperty(this, x => x.IsConnected);

         Create = ReactiveCommand.Create(OnCreate);

         // Rekeying by Name makes the search and sort layers work on display names. DisposeMany
         // disposes a schedule view model when its schedule leaves the source or is replaced.
         IObservableCache<AutomationScheduleViewModel, string> filter = scheduleService.Connect(s => s.AccountId == _account.Id && s.IsAvailable())
                                                                                        .Transform(viewModelFactory.AutomationScheduleViewModel)
                                                                                        .ChangeKey(x => x.Name)
                                                                                        .DisposeMany()
                                                                                        .AsObservableCache();

         // A Filter driven by an observable predicate holds back every item until the first
         // predicate arrives.
         IObservableCache<ResourceViewModel, string> search = filter.Connect()
                                                                    .Filter(_searchObservable)
                                                                    .Transform(x => (ResourceViewModel)x)
                                                                    .AsObservableCache();

         // The sorted changes are moved to the main thread before Bind, because _visible is
         // exposed as Children for the UI.
         IDisposable loaded = search.Connect()
                                    .Sort(SortExpressionComparer<ResourceViewModel>.Ascending(x => x.Name))
                                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                                    .Bind(out _visible)
                                    .Subscribe();

         // During a search the node is shown and expanded only when at least one schedule matches;
         // a throttled count of 0 hides and collapses it. Outside a search it is always visible
         // and IsExpanded is left alone.
         IDisposable nodata = this.WhenAnyValue(x => x.IsSearching)
                                  .CombineLatest(search.CountChanged.Throttle(TimeSpan.FromMilliseconds(500)))
                                  .Select(x => (x.Item1, x.Item2 != 0))
                                  .ObserveOn(RxSchedulers.MainThreadScheduler)
                                  .Subscribe(x =>
                                  {
                                     if (x.Item1)
                                     {
                                        IsExpanded = IsVisible = x.Item2;
                                        return;
                                     }

                                     IsVisible = true;
                                  });

         // AutoRefresh re-emits when any schedule's SyncStatus changes. The whole set is then
         // reduced to one status by ResourceStatus, and throttling makes a burst of changes
         // produce a single update.
         IDisposable status = filter.Connect()
                                    .AutoRefresh(x => x.SyncStatus, TimeSpan.FromMilliseconds(500))
                                    .ToCollection()
                                    .Throttle(TimeSpan.FromMilliseconds(500))
                                    .Select(x => x.ResourceStatus())
                                    .ObserveOnMainThread()
                                    .BindTo(this, x => x.SyncStatus);

         // The match-all predicate releases every schedule into Children before any search has
         // run; without it the node would stay empty.
         _searchObservable.OnNext(_ => true);

         _cleanUp = new CompositeDisposable(filter,
                                            search,
                                            loaded,
                                            status,
                                            nodata,
                                            status);
      }

      public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Create { get; }

      public bool IsConnected => _isConnected.Value;

      public bool IsSearching { get => _isSearching; set => this.RaiseAndSetIfChanged(ref _isSearching, value); }

      public void Dispose()
      {
         _cleanUp.Dispose();
      }

      public override void Search(string searchText, TextSearchOptions options)
      {
         // An empty or null text clears IsSearching, so the visibility pipeline stops hiding the
         // node while the new predicate is applied.
         IsSearching = !string.IsNullOrEmpty(searchText);
         _searchObservable.OnNext(x => x.Name.IsMatch(searchText, options));
      }

      private static void Merge(AutomationSchedule existing, AutomationSchedule copy)
      {
         copy.Id = existing.Id;
         copy.CloudCreatedOn = existing.CloudCreatedOn;
         copy.CloudLastModifiedOn = existing.CloudLastModifiedOn;
         copy.SyncStatus = SyncStatus.Synchronized;
      }

      private void OnCreate()
      {
         // The add dialog's view model is created for this account and disposed once ShowDialog
         // returns.
         using (AddAutomationScheduleViewModel viewModel = _viewModelFactory.AddAutomationScheduleViewModel(_account))
         {
            _dialogService.ShowDialog(viewModel);
         }
      }
   }
}
