/*
 * Represents one Azure subscription as a tree node holding its automation accounts. Account view
 * models from the subscription service are cached, and the visible ones are sorted and bound to
 * Children on the main thread. A second pipeline recalculates SyncStatus from all the accounts'
 * statuses. Search sets IsSearching and IsMatch and forwards the text to every account; those
 * flags and the count of visible accounts decide this node's visibility and expansion. The
 * availability of Enable, Disable and UpdateLicenseKeys is fixed at construction from the
 * subscription's disabled flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;
using Unit = System.Reactive.Unit;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public class SubscriptionViewModel : ResourceViewModel, IDisposable
	{
		private const string DisabledToolTip = "Synchronization with Azure has been disabled.";
		private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<ResourceViewModel> _visible;
		private readonly DynamicData.IObservableCache<AutomationAccountViewModel, string> _cache;
		private bool _isSearching;
		private readonly ObservableAsPropertyHelper<bool> _isActive;
		private readonly CloudViewModel _parent;
		private readonly ISubscriptionService _subscriptionService;

		private readonly CompositeDisposable _cleanUp;
		private bool _isMatch;

		public SubscriptionViewModel(CloudViewModel parent, Subscription subscription, IAzureService azureService, ISubscriptionService subscriptionService, IMessageService messageService, IViewModelFactory viewModelFactory)
			: base(subscription.Name, messageService)
		{
			Subscription = EnsureThat.EnsureArg.IsNotNull(subscription, nameof(subscription));
			AzureService = EnsureThat.EnsureArg.IsNotNull(azureService, nameof(azureService));
			_parent = EnsureThat.EnsureArg.IsNotNull(parent, nameof(parent));
			_subscriptionService = EnsureThat.EnsureArg.IsNotNull(subscriptionService, nameof(subscriptionService));
			EnsureThat.EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));

			SyncStatus = subscription.SyncStatus;

			IsEnabled = !subscription.IsDisabled;
			ToolTip = IsEnabled
				? string.Empty
				: DisabledToolTip;

			// Observable.Return emits a single constant, so whether these commands can execute
			// never changes during this view model's life.
			var canDisable = Observable.Return(IsEnabled);
			Disable = ReactiveCommand.CreateFromTask(OnDisableAsync, canDisable);

			var canEnable = Observable.Return(!IsEnabled);
			Enable = ReactiveCommand.CreateFromTask(OnEnableAsync, canEnable);

			CollapseAll = ReactiveCommand.Create(Collapse);
			CopySubscriptionId = ReactiveCommand.Create(OnCopySubscriptionId);

			var canUpdateLicenseKeyNow = Observable.Return(IsEnabled);
			UpdateLicenseKeys = ReactiveCommand.CreateFromTask(OnUpdateConnectionLicences, canUpdateLicenseKeyNow);

			// IsActive follows the Azure service's active subscription and is true when that
			// subscription's Id equals this one's.
			_isActive = this.WhenAnyValue(vm => vm.AzureService.ActiveSubscription)
			                .Select(s => s?.Id == Subscription.Id)
			                .ToProperty(this, x => x.IsActive);

			// Each account view model is given this instance as its parent. DisposeMany disposes
			// an account view model when it leaves the cache.
			_cache = subscriptionService.Connect(subscription)
			                            .Transform(automationAccount => viewModelFactory.AutomationAccountViewModel(this, automationAccount))
			                            .DisposeMany()
			                            .AsObservableCache();

			var filteredCache = _cache.Connect()
			                          .AutoRefresh(x => x.IsVisible)
			                          .Filter(x => x.IsVisible)
			                          .AsObservableCache();

			// Descending on a bool puts enabled accounts before disabled ones, and names are
			// sorted ascending within each group. The 25 passed to Bind is the reset threshold for
			// large change sets.
			var bindingSubscription = filteredCache.Connect()
			                            .Transform(x => (ResourceViewModel)x)
			                            .Sort(SortExpressionComparer<ResourceViewModel>
			                                  .Descending(x => x.IsEnabled).ThenByAscending(x => x.Name), SortOptimisations.None)
			                            .ObserveOn(RxSchedulers.MainThreadScheduler)
			                            .Bind(out _visible, 25)
			                            .Subscribe();

			// While searching, the node is shown if its own name matched or any account is still
			// visible, and it is expanded only when accounts are visible. For example, a matching
			// name with no visible accounts shows the node collapsed. When not searching, the node
			// is always shown and its expansion is left alone. The account count is throttled by
			// 250 ms.
			var visibilitySubscription = this.WhenAnyValue(x => x.IsSearching, x => x.IsMatch, (isSearching, isMatch) => (isSearching, isMatch))
			                   .CombineLatest(filteredCache.CountChanged.Throttle(TimeSpan.FromMilliseconds(250)), (x, y) => (x: x.isSearching, x.isMatch, hasAccounts: y != 0))
			                   .ObserveOn(RxSchedulers.MainThreadScheduler)
			                   .Subscribe(x =>
			                   {
				                   if (x.x)
				                   {
					                   IsVisible = x.isMatch || x.hasAccounts;
					                   IsExpanded = x.hasAccounts;
				                   }
				                   else
				                   {
					                   IsVisible = true;
				                   }
			                   });

			// A SyncStatus change on any account re-collects every account. The 500 ms throttle
			// turns a burst of changes into one ResourceStatus value, which replaces the initial
			// status taken from the subscription.
			var statusSubscription = _cache.Connect()
			                     .AutoRefresh(x => x.SyncStatus)
			                     .ToCollection()
			                     .Throttle(TimeSpan.FromMilliseconds(500))
			                     .Select(x => x.ResourceStatus())
			                     .ObserveOn(RxSchedulers.MainThreadScheduler)
			                     .BindTo(this, x => x.SyncStatus);

			_cleanUp = new CompositeDisposable(_cache, _isActive, bindingSubscription, visibilitySubscription, statusSubscription);
		}

		public IAzureService AzureService { get; }

		public override ReadOnlyObservableCollection<ResourceViewModel> Children => _visible;

		public ReactiveCommand<Unit, Unit> CollapseAll { get; }
		public ReactiveCommand<Unit, Unit> CopySubscriptionId { get; }

		public ReactiveCommand<Unit, Unit> Disable { get; }

		public ReactiveCommand<Unit, Unit> Enable { get; }

		public bool IsSearching
		{
			get => _isSearching;
			set => this.RaiseAndSetIfChanged(ref _isSearching, value);
		}

		private bool IsMatch
		{
			get => _isMatch;
			set => this.RaiseAndSetIfChanged(ref _isMatch, value);
		}

		public Subscription Subscription { get; }

		public string ToolTip { get; }

		public ReactiveCommand<Unit, Unit> UpdateLicenseKeys { get; }

		public void Dispose()
		{
			_cleanUp.Dispose();
		}

		public bool IsActive => _isActive.Value;

		/// <summary>
		/// IsMatch changes only while searching. After the search is cleared it keeps its last
		/// value, but the visibility pipeline ignores it because IsSearching is false.
		/// </summary>
		public override void Search(string searchText, Shared.Extensions.TextSearchOptions options)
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

			foreach (var item in _cache.Items)
			{
				item.Search(searchText, options);
			}
		}

		/// <summary>
		/// Forwards the selection to the parent CloudViewModel, so accounts reach the parent
		/// through this node.
		/// </summary>
		public void Select(ResourceViewModel resource)
		{
			_parent.SelectItem(resource);
		}

		private void OnCopySubscriptionId()
		{
			MessageService.CopyTextToClipboard(Subscription.SubscriptionId);
		}

		private async Task OnDisableAsync()
		{
			ShowErrorsIfAny(await _subscriptionService.DisableAsync(Subscription));
		}

		private async Task OnEnableAsync()
		{
			ShowErrorsIfAny(await _subscriptionService.EnableAsync(Subscription));
		}

		/// <summary>
		/// All outcomes are reported through ShowInfo, errors included. With no successes and no
		/// errors, a single notice is shown. With successes only, just the updated list is shown.
		/// When there are errors, they are listed after any successes; for example, two successes
		/// and one error give a header, two lines, a second header and one line.
		/// </summary>
		private async Task OnUpdateConnectionLicences()
		{
			var licenseKeysUpdated = await _subscriptionService.UpdateLicenseKeysAsync(Subscription);

			if (licenseKeysUpdated.Successes.Count == 0 && licenseKeysUpdated.Errors.Count == 0)
			{
				ShowInfo("There were no connections that required updating");
				return;
			}

			var messageBuilder = new StringBuilder();

			if (licenseKeysUpdated.Successes.Count != 0)
			{
				messageBuilder.AppendLine("The following connections were updated:");
				foreach (var success in licenseKeysUpdated.Successes)
				{
					messageBuilder.AppendLine($" - {success.Message}");
				}

				if (licenseKeysUpdated.Errors.Count == 0)
				{
					ShowInfo(messageBuilder.ToString());
					return;
				}
			}

			messageBuilder.AppendLine("The following connections were not updated:");

			foreach (var error in licenseKeysUpdated.Errors)
			{
				messageBuilder.AppendLine($" - {error.Message}");
			}

			ShowInfo(messageBuilder.ToString());
		}
	}
}
