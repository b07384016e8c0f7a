/*
 * Serves as the main window's view model. It wires the Azure, document, license and Git services
 * into bindable state and exposes the menu and toolbar commands. The constructor turns each
 * service's DynamicData source into a sorted, read-only collection that is bound on the main
 * thread. It also projects service properties into read-only properties through
 * ObservableAsPropertyHelper fields. Many commands take their enabled state from observables of
 * the active automation account, the active document, or the active repository, profile, branch
 * and remote or stash counts. Git profile, repository and branch selections flow back and forth
 * between this class and the team service.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

// ReSharper disable once CheckNamespace
namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed partial class ShellViewModel : RunbookStudioScreen, IShellViewModel
    {
        /// <summary>
        /// Collects the bindings, property helpers and commands that are registered with
        /// DisposeWith. Dispose(true) releases everything added here in one call.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        /// <summary>
        /// Enabled automation accounts of the active subscription, sorted by name. The constructor
        /// fills it through Bind, and it is exposed as AutomationAccounts.
        /// </summary>
        private readonly ReadOnlyObservableCollection<AutomationAccount> _automationAccounts;

        /// <summary>
        /// Local branches sorted by friendly name; after each change to this list, ActiveBranch is
        /// reset to the head branch.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GitBranch> _branches;
        /// <summary>
        /// Backing helper for ConnectionStatus, derived from IsSignedIn.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _connectionStatus;
        /// <summary>
        /// Open documents as listed by the document manager, mirrored on the main thread.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IDocumentViewModel> _documents;

        private readonly ReadOnlyObservableCollection<GitProfile> _gitProfiles;
        /// <summary>
        /// True while at least one tracked file has a status other than Unaltered.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _hasChanges;
        private readonly ObservableAsPropertyHelper<bool> _isVersionControlEnabled;
        /// <summary>
        /// Holds the single Profiles.Watch subscription started by SelectProfileWhenLoaded.
        /// Assigning a new disposable disposes the previous one, so only the most recently added
        /// profile is followed.
        /// </summary>
        private readonly SerialDisposable _profileSelector = new SerialDisposable();

        /// <summary>
        /// Current number of remotes; Pull and Push need it to be non-zero.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int> _remoteCount;
        private readonly ReadOnlyObservableCollection<GitRepository> _repositories;
        private readonly ObservableAsPropertyHelper<bool> _signedIn;
        /// <summary>
        /// Current number of stashes, counted from the team service's stash list.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int> _stashCount;

        private readonly IMessageService _messageService;
        private readonly ReadOnlyObservableCollection<Subscription> _subscriptions;

        private readonly IViewModelFactory _viewModelFactory;

        /// <summary>
        /// Set to the head branch whenever the branch list changes. A later value whose IsHead is
        /// false triggers CheckoutBranch. The checkout result is then written back here.
        /// </summary>
        [Reactive] public partial GitBranch ActiveBranch { get; set; }
        /// <summary>
        /// Kept in step with TeamService.ActiveProfile in both directions. Local changes go to the
        /// service, skipping the initial value. Service changes come back after a 100 ms throttle.
        /// </summary>
        [Reactive] public partial GitProfile ActiveProfile { get; set; }
        /// <summary>
        /// Mirrors TeamService.ActiveRepository. Every change after the first reopens that
        /// repository through OnRepositoryChanged.
        /// </summary>
        [Reactive] public partial GitRepository ActiveRepository { get; set; }

        /// <summary>
        /// Each change after the initial value is written to the user options.
        /// </summary>
        [Reactive] public partial double PropertiesPanelWidth { get; set; }
        [Reactive] public partial double ResourcesPanelWidth { get; set; }


        /// <summary>
        /// Builds every binding and command. Some steps depend on earlier ones: RightSidePane must
        /// hold a screen before ActivateTaskScreen can deactivate it, and CheckoutBranch is
        /// assigned before the ActiveBranch subscription that invokes it.
        /// </summary>
        public ShellViewModel(
            IUserOptions userOptions,
            IAzureService azureService,
            IDialogService dialogService,
            IFileService fileService,
            ILicenseService licenseService,
            IMessageService messageService,
            ITeamService teamService,
            ITenantService tenantService,
            IDocumentManager documentManager,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            // The services kept as properties are null-checked here. EnsureArg throws on null, so
            // a missing service fails construction instead of failing later inside a binding.
            UserOptions = EnsureArg.IsNotNull(userOptions);
            AzureService = EnsureArg.IsNotNull(azureService);
            DialogService = EnsureArg.IsNotNull(dialogService);
            FileService = EnsureArg.IsNotNull(fileService);
            LicenseService = EnsureArg.IsNotNull(licenseService);
            DocumentManager = EnsureArg.IsNotNull(documentManager);
            TeamService = EnsureArg.IsNotNull(teamService);
            EnsureArg.IsNotNull(viewModelFactory);

            _messageService = EnsureArg.IsNotNull(messageService);
            _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory);

            StatusBar = viewModelFactory.StatusBarViewModel();

            // The Connect predicate passes only subscriptions that are not disabled, and
            // suppressEmptyChangeSets stops empty change sets from reaching the sort. ObserveOn
            // comes before Bind, so the bound collection is changed only on the main thread.
            AzureService.Subscriptions.Connect(x => !x.IsDisabled, suppressEmptyChangeSets: true)
                        .Sort(SortExpressionComparer<Subscription>.Ascending(x => x.Name))
                        .ObserveOn(RxSchedulers.MainThreadScheduler)
                        .Bind(out _subscriptions)
                        .Subscribe()
                        .DisposeWith(_cleanUp);

            // Builds a new predicate each time the active subscription changes. Filter with an
            // observable predicate re-checks every account against the latest one, so the list
            // switches to the new subscription's accounts.
            var accountFilter = this.WhenAnyValue(x => x.AzureService.ActiveSubscription)
                                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                                    .Select(BuildAutomationAccountFilter);

            AzureService.AutomationAccounts.Connect(x => !x.IsDisabled, suppressEmptyChangeSets: true)
                        .Filter(accountFilter)
                        .Sort(SortExpressionComparer<AutomationAccount>.Ascending(x => x.Name))
                        .ObserveOn(RxSchedulers.MainThreadScheduler)
                        .Bind(out _automationAccounts)
                        .Subscribe()
                        .DisposeWith(_cleanUp);

            // Repositories sort by the last segment of their path, so C:\src\Runbooks sorts as
            // "Runbooks". A path ending in a separator yields an empty name and sorts first.
            TeamService.Repository.AllRepositories.Connect()
                       .Sort(SortExpressionComparer<GitRepository>.Ascending(x => Path.GetFileName(x.Path)))
                       .ObserveOn(RxSchedulers.MainThreadScheduler)
                       .Bind(out _repositories)
                       .Subscribe()
                       .DisposeWith(_cleanUp);

            // Git profiles sorted by name for the profile selector.
            TeamService.Profiles.Connect()
                       .Sort(SortExpressionComparer<GitProfile>.Ascending(x => x.Name))
                       .ObserveOn(RxSchedulers.MainThreadScheduler)
                       .Bind(out _gitProfiles)
                       .Subscribe()
                       .DisposeWith(_cleanUp);

            // Version control is on unless the license reports a starter version. A null license
            // status also counts as enabled, because null?.IsStarterVersion != true evaluates to
            // true.
            _isVersionControlEnabled = this.WhenAnyValue(x => x.LicenseService.AppLicenseStatus)
                                           .Select(x => x?.IsStarterVersion != true)
                                           .ToProperty(this,
                                                       x => x.IsVersionControlEnabled,
                                                       scheduler: RxSchedulers.MainThreadScheduler)
                                           .DisposeWith(_cleanUp);

            // Copies the service's active repository here; the subscription below reacts to the
            // copy.
            this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .BindTo(this, x => x.ActiveRepository)
                .DisposeWith(_cleanUp);

            // Skip(1) drops the value WhenAnyValue emits on subscribing. Only later changes,
            // including those copied from the service above, reopen the repository.
            this.WhenAnyValue(x => x.ActiveRepository)
                .Skip(1)
                .Subscribe(_ => OnRepositoryChanged());

            // Pushes local profile choices to the service. Skip(1) keeps construction from
            // overwriting the service's profile with this property's default null.
            this.WhenAnyValue(x => x.ActiveProfile)
                .Skip(1)
                .BindTo(this, x => x.TeamService.ActiveProfile);

            // After every change set, ActiveBranch becomes the branch whose IsHead is true, or
            // null if none is. This assignment does not start a checkout, because only branches
            // with IsHead false pass the ActiveBranch filter.
            TeamService.Branches.Local.Connect()
                       .Sort(SortExpressionComparer<GitBranch>.Ascending(x => x.FriendlyName))
                       .ObserveOn(RxSchedulers.MainThreadScheduler)
                       .Bind(out _branches)
                       .Subscribe(_ => ActiveBranch = _branches.FirstOrDefault(x => x.IsHead))
                       .DisposeWith(_cleanUp);

            // ForAggregation().Count() emits the running item count after each change set, so
            // StashCount follows both additions and removals.
            _stashCount = TeamService.Stashes.Connect()
                                     .ForAggregation()
                                     .Count()
                                     .ToProperty(this, x => x.StashCount, scheduler: RxSchedulers.MainThreadScheduler)
                                     .DisposeWith(_cleanUp);

            // Counts remotes the same way; the Pull and Push commands read RemoteCount.
            _remoteCount = TeamService.Remotes.Connect()
                                      .ForAggregation()
                                      .Count()
                                      .ToProperty(this, x => x.RemoteCount, scheduler: RxSchedulers.MainThreadScheduler)
                                      .DisposeWith(_cleanUp);

            // Counts only files whose status is not Unaltered. Zero maps to false and any other
            // count maps to true.
            _hasChanges = TeamService.Changes.Connect(x => x.Status != GitFileStatus.Unaltered)
                                     .ForAggregation()
                                     .Count()
                                     .Select(x => x != 0)
                                     .ToProperty(this,
                                                 x => x.HasChanges,
                                                 scheduler: RxSchedulers.MainThreadScheduler)
                                     .DisposeWith(_cleanUp);

            // Mirrors the document manager's documents into a collection the UI can bind to.
            DocumentManager.Documents.Connect()
                           .ObserveOn(RxSchedulers.MainThreadScheduler)
                           .Bind(out _documents)
                           .Subscribe()
                           .DisposeWith(_cleanUp);

            // IsGraphical is true only while the active document is a GraphicalRunbookViewModel;
            // null or any other document type gives false.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x => IsGraphical = x is GraphicalRunbookViewModel)
                .DisposeWith(_cleanUp);

            // When the active document becomes null, the right pane falls back to a freshly
            // created default designer. Because it is a new instance each time,
            // ActivateTaskScreen's same-instance check does not skip it.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .Where(x => x == null)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => ActivateTaskScreen(new DefaultDesignerViewModel(messageService)))
                .DisposeWith(_cleanUp);

            // Projects the Azure sign-in flag into IsSignedIn on the main thread.
            _signedIn = this.WhenAnyValue(x => x.AzureService.IsSignedIn)
                            .ToProperty(this,
                                        x => x.IsSignedIn,
                                        scheduler: RxSchedulers.MainThreadScheduler)
                            .DisposeWith(_cleanUp);

            // ActiveTenant is read only when IsSignedIn emits. A tenant change while staying
            // signed in does not update the text.
            _connectionStatus = this.WhenAnyValue(x => x.IsSignedIn)
                                    .Select(isConnected => isConnected
                                                ? $"Connected to {tenantService.ActiveTenant}"
                                                : "Disconnected")
                                    .ToProperty(this,
                                                x => x.ConnectionStatus,
                                                scheduler: RxSchedulers.MainThreadScheduler)
                                    .DisposeWith(_cleanUp);

            // The explorer pane is disposed together with the other entries in _cleanUp.
            LeftSidePane = viewModelFactory.ExplorerViewModel()
                                           .DisposeWith(_cleanUp);

            // Gives RightSidePane a screen to deactivate on the first ActivateTaskScreen call.
            RightSidePane = viewModelFactory.DefaultDesignerViewModel();

            // The open and new-runbook menus are built directly; the other menu view models come
            // from the factory.
            OpenMenu = new OpenMenuViewModel(DialogService, DocumentManager, viewModelFactory);
            ProductInformation = viewModelFactory.ProductInformationViewModel();
            NewRunbookMenu = new NewRunbookMenuViewModel(DocumentManager);
            AccountMenu = viewModelFactory.AccountMenuViewModel();
            TeamMenu = viewModelFactory.VersionControlMenuViewModel();

            #region Commands

            //
            // Commands requiring an Automation Account selected
            //

            var automationAccountActive = this.WhenAnyValue(x => x.AzureService.ActiveAutomationAccount)
                                              .SelectNotNull();

            // These asset commands are enabled only while an automation account is active.
            NewCertificate = ReactiveCommand.Create(OnNewCertificateAsset, automationAccountActive);
            NewConnection = ReactiveCommand.Create(OnNewConnectionAsset, automationAccountActive);
            NewCredential = ReactiveCommand.Create(OnNewCredentialAsset, automationAccountActive);
            NewSchedule = ReactiveCommand.Create(OnNewScheduleAsset, automationAccountActive);
            NewVariable = ReactiveCommand.Create(OnNewVariableAsset, automationAccountActive);
            // Sign-in and sign-out are enabled by opposite states of AzureService.IsSignedIn.
            DisconnectAzure = CreateSignOutCommand();
            ConnectAzure = CreateSignInCommand();

            //
            // Commands that are always accessible
            //

            NewGraphPowerShellWorkflowRunbook =
                ReactiveCommand.Create(DocumentManager.NewGraphPowerShellWorkflowRunbook);

            NewPowerShellWorkflowRunbook = ReactiveCommand.Create(DocumentManager.NewPowerShellWorkflowRunbook);

            NewGraphPowerShellRunbook = ReactiveCommand.Create(DocumentManager.NewGraphPowerShellRunbook);

            NewPowerShellRunbook = ReactiveCommand.Create(DocumentManager.NewPowerShellRunbook);

            NewPython2Runbook = ReactiveCommand.Create(() => DocumentManager.NewRunbook(Shared.Models.AutomationRunbookType.Python3));

            //
            // Commands requiring an open document
            //

            var documentSelected = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                                       .SelectNotNull();

            // CloseAll and SaveAll stay disabled until a document is active; Open below has no
            // condition.
            CloseAll = ReactiveCommand.Create(DocumentManager.CloseAllDocuments, documentSelected);
            SaveAll = ReactiveCommand.Create(DocumentManager.SaveAll, documentSelected);
            Open = ReactiveCommand.CreateFromTask(DocumentManager.Open);
            SaveAs = CreateSaveAsCommand();
            Close = CreateCloseCommand();
            Save = CreateSaveCommand();
            // Dialog-only commands with no enabling condition.
            Options = ReactiveCommand.Create(DialogService.ShowUserOptionsDialog);
            SmartConnections = ReactiveCommand.Create(OnSmartConnections);

            AddGitProfile = ReactiveCommand.Create(OnAddGitProfile);
            Exit = ReactiveCommand.Create(OnExit);

            // Clone and init open their dialogs; opening, closing and the Git operations below are
            // built by helpers that add their own conditions.
            CloneRepository = ReactiveCommand.Create(DialogService.ShowCloneRepositoryDialog);
            InitRepository = ReactiveCommand.Create(DialogService.ShowInitGitRepositoryDialog);
            OpenRepository = ReactiveCommand.Create(OnOpenRepository);
            CloseRepository = CreateCloseRepositoryCommand();
            ShowGitHistory = CreateShowHistoryCommand();
            CheckoutBranch = CreateCheckoutCommand();
            Branch = CreateAddBranchCommand();
            Stash = CreateStashCommand();
            Pop = CreatePopStashCommand();
            Push = CreatePushCommand();
            Pull = CreatePullCommand();

            // The title follows the active document's DisplayName, for example "Evmeto Runbook
            // Studio - MyRunbook". When no document is active, the binding below sets the plain
            // product name.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument.DisplayName)
                .Select(x => "Evmeto Runbook Studio - " + x)
                .BindTo(this, x => x.DisplayName)
                .DisposeWith(_cleanUp);

            // Matches only a null active document, so it covers the case the title binding above
            // cannot produce a name for.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .Where(x => x == null)
                .Select(_ => "Evmeto Runbook Studio")
                .BindTo(this, x => x.DisplayName)
                .DisposeWith(_cleanUp);

            // Only a non-null branch with IsHead false starts a checkout. The head branch set by
            // the branch-list subscription and null are filtered out.
            this.WhenAnyValue(x => x.ActiveBranch)
                .Skip(1)
                .Where(x => x?.IsHead == false)
                .InvokeCommand(this, x => x.CheckoutBranch);

            // Writes width changes back to the user options, skipping the initial value.
            this.WhenAnyValue(x => x.PropertiesPanelWidth)
                .Skip(1)
                .BindTo(userOptions, x => x.PropertiesPanelWidth);

            this.WhenAnyValue(x => x.ResourcesPanelWidth)
                .Skip(1)
                .BindTo(userOptions, x => x.ResourcesPanelWidth);

            // Repeats the fallback to a new default designer whenever the active document becomes
            // null.
            this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                .Where(x => x == null)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => ActivateTaskScreen(new DefaultDesignerViewModel(messageService)))
                .DisposeWith(_cleanUp);

            // Throttle waits for 100 ms of quiet before copying the service's profile, so a burst
            // of changes delivers only the last one. The copied value then flows back to the
            // service through the Skip(1) binding above.
            this.WhenAnyValue(x => x.TeamService.ActiveProfile)
                .Throttle(TimeSpan.FromMilliseconds(100), RxSchedulers.MainThreadScheduler)
                .BindTo(this, x => x.ActiveProfile)
                .DisposeWith(_cleanUp);

            #endregion
        }

        /// <summary>
        /// Returns a predicate for one subscription: an account passes when its SubscriptionId
        /// equals that subscription's Id and it is not disabled. With a null subscription, the Id
        /// side of the comparison is null.
        /// </summary>
        private static Func<AutomationAccount, bool> BuildAutomationAccountFilter(Subscription subscription)
        {
            return automationAccount => automationAccount.SubscriptionId == subscription?.Id && !automationAccount.IsDisabled;
        }

        public AccountMenuViewModel AccountMenu { get; }
        public ReactiveCommand<Unit, Unit> AddGitProfile { get; }
        public ReadOnlyObservableCollection<AutomationAccount> AutomationAccounts => _automationAccounts;
        public IAzureService AzureService { get; }

        public ReactiveCommand<Unit, Optional<GitBranch>> Branch { get; }
        public ReadOnlyObservableCollection<GitBranch> Branches => _branches;
        public ReactiveCommand<GitBranch, GitBranch> CheckoutBranch { get; }

        public ReactiveCommand<Unit, Unit> CloneRepository { get; }

        public ReactiveCommand<Unit, Unit> Close { get; }

        public ReactiveCommand<Unit, Unit> CloseAll { get; }
        public ReactiveCommand<Unit, Unit> CloseRepository { get; }
        public ReactiveCommand<Unit, Unit> ConnectAzure { get; }
        public string ConnectionStatus => _connectionStatus.Value;

        public IDialogService DialogService { get; }
        public ReactiveCommand<Unit, Unit> DisconnectAzure { get; }

        [Reactive] public override partial string DisplayName { get; set; } = string.Empty;
        public IDocumentManager DocumentManager { get; }
        public ReactiveCommand<Unit, Unit> Exit { get; }
        public IFileService FileService { get; }
        public bool HasChanges => _hasChanges.Value;

        public ReactiveCommand<Unit, Unit> InitRepository { get; }

        [Reactive] public partial bool IsGraphical { get; set; }
        public bool IsSignedIn => _signedIn.Value;

        public bool IsVersionControlEnabled => _isVersionControlEnabled.Value;
        public ExplorerViewModel LeftSidePane { get; }
        public ILicenseService LicenseService { get; }

        public ReactiveCommand<Unit, Unit> NewCertificate { get; }
        public ReactiveCommand<Unit, Unit> NewConnection { get; }
        public ReactiveCommand<Unit, Unit> NewCredential { get; }
        public ReactiveCommand<Unit, Unit> NewGraphPowerShellRunbook { get; }
        public ReactiveCommand<Unit, Unit> NewGraphPowerShellWorkflowRunbook { get; }
        public ReactiveCommand<Unit, Unit> NewPowerShellRunbook { get; }
        public ReactiveCommand<Unit, Unit> NewPowerShellWorkflowRunbook { get; }
        public ReactiveCommand<Unit, Unit> NewPython2Runbook { get; }
        public object NewRunbookMenu { get; }
        public ReactiveCommand<Unit, Unit> NewSchedule { get; }
        public ReactiveCommand<Unit, Unit> NewVariable { get; }
        public ReactiveCommand<Unit, Unit> Open { get; }
        public object OpenMenu { get; }
        public ReactiveCommand<Unit, Unit> OpenRepository { get; }
        public ReactiveCommand<Unit, Unit> Options { get; }
        public ReactiveCommand<Unit, Unit> Pop { get; }
        public ProductInformationViewModel ProductInformation { get; }
        public ReadOnlyObservableCollection<GitProfile> Profiles => _gitProfiles;
        public ReactiveCommand<Unit, Unit> Pull { get; }

        public ReactiveCommand<Unit, Unit> Push { get; }

        public int RemoteCount => _remoteCount.Value;

        [Reactive] public partial IRunbookStudioScreen RightSidePane { get; set; }

        public ReactiveCommand<Unit, Unit> Save { get; }
        public ReactiveCommand<Unit, Unit> SaveAll { get; }
        public ReactiveCommand<Unit, Unit> SaveAs { get; }
        public ReactiveCommand<Unit, Unit> ShowGitHistory { get; }
        public ReactiveCommand<Unit, Unit> SmartConnections { get; }
        public ReactiveCommand<Unit, Unit> Stash { get; }
        public int StashCount => _stashCount.Value;
        public IDisposable StatusBar { get; }

        public ReadOnlyObservableCollection<Subscription> Subscriptions => _subscriptions;

        public ITeamMenuViewModel TeamMenu { get; }
        public ReadOnlyObservableCollection<GitRepository> TeamRepositories => _repositories;
        public ITeamService TeamService { get; }
        public IUserOptions UserOptions { get; }

        /// <summary>
        /// Swaps the screen in the right pane. Passing the screen that is already shown does
        /// nothing.
        /// </summary>
        public void ActivateTaskScreen(IRunbookStudioScreen viewModel)
        {
            if (RightSidePane == viewModel)
            {
                return;
            }

            // The current pane is deactivated with true before the new one is activated and
            // assigned, so two panes are never active at the same time.
            RightSidePane.Deactivate(true);
            viewModel.Activate();
            RightSidePane = viewModel;

            // Only a screen whose DisplayName is exactly "Runbook" (ordinal and case-sensitive)
            // clears the selection. That happens only when the active document is a graphical
            // runbook; otherwise the null-conditional call does nothing.
            if (viewModel.DisplayName.Equals("Runbook", StringComparison.Ordinal))
            {
                (DocumentManager.ActiveDocument as IGraphicalRunbookViewModel)?.ClearSelection();
            }
        }

        [Reactive] public partial string BusyStatus { get; set; } = string.Empty;
        public ReadOnlyObservableCollection<IDocumentViewModel> Documents => _documents;
        [Reactive] public partial bool IsBusy { get; set; }

        /// <summary>
        /// The three pane switches delegate directly to the explorer in the left pane.
        /// </summary>
        public void ActivateMergeConflictPane() => LeftSidePane.ShowMergeConflictsPane();
        public void ActivateFileChangesPane() => LeftSidePane.ShowFileChangesPane();
        public void ActivateActiveRepositoryPane() => LeftSidePane.ShowActiveRepositoryPane();

        /// <summary>
        /// Acts only when the right pane is a GroupCollectionViewModel whose Parent is an
        /// AutomationRunbookViewModel. That runbook then shows its task screen again, and any other
        /// pane is left alone.
        /// </summary>
        public void RefreshTaskScreen()
        {
            if (RightSidePane is not GroupCollectionViewModel groupCollection)
            {
                return;
            }

            if (groupCollection.Parent is AutomationRunbookViewModel runbookViewModel)
            {
                runbookViewModel.ShowTaskScreen();
            }
        }

        /// <summary>
        /// Releases _cleanUp only when disposing is true, then passes the same flag to the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Commands

        /// <summary>
        /// Enabled while the service has an active repository. The dialog starts the new branch
        /// from the current head, and the command returns the dialog's Optional&lt;GitBranch&gt;.
        /// </summary>
        private ReactiveCommand<Unit, Optional<GitBranch>> CreateAddBranchCommand()
        {
            var repositorySelected = this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                                         .ObserveOn(RxSchedulers.MainThreadScheduler)
                                         .SelectNotNull();

            return ReactiveCommand.Create(() => DialogService.ShowAddBranchDialog(TeamService.Branches.Head),
                                          repositorySelected)
                                  .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Checks out the given branch and returns it. On any exception, the message is shown and
        /// the current head is returned, so ActiveBranch returns to the branch that is actually
        /// checked out.
        /// </summary>
        private ReactiveCommand<GitBranch, GitBranch> CreateCheckoutCommand()
        {
            var command = ReactiveCommand.Create<GitBranch, GitBranch>(branch =>
            {
                // A null branch is rejected here, before the try, so it is not reported through
                // ShowError.
                EnsureArg.IsNotNull(branch, nameof(branch));

                try
                {
                    return TeamService.Branches.Checkout(branch);
                }
                catch (Exception e)
                {
                    ShowError(e.Message);
                    return TeamService.Branches.Head;
                }
            });

            // Every checkout result, whether the new branch or the fallback head, is written to
            // ActiveBranch.
            command.BindTo(this, x => x.ActiveBranch);

            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Enabled only with an active document. The body checks again and throws if the document
        /// is gone by the time the command runs.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateCloseCommand()
        {
            var documentSelected = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                                       .SelectNotNull();

            var command = ReactiveCommand.Create(() =>
            {
                var openDocument = DocumentManager.ActiveDocument ?? throw NoDocumentSelectedException();
                DocumentManager.TryClose(openDocument);
            }, documentSelected);

            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Enabled only while the service has an active repository; the command asks the service to
        /// close it.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateCloseRepositoryCommand()
        {
            var repositorySelected = this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                                         .ObserveOn(RxSchedulers.MainThreadScheduler)
                                         .SelectNotNull();

            var command = ReactiveCommand.Create(() => TeamService.CloseRepository(), repositorySelected);
            return command.DisposeWith(_cleanUp);
        }

        private ReactiveCommand<Unit, Unit> CreatePopStashCommand()
        {
            // ItemCount and StagedCount are observed with WhenAnyValue, so these values update
            // only when the stash and change objects raise property notifications.
            var stashHasAnyItems = TeamService.Stashes.WhenAnyValue(x => x.ItemCount)
                                              .Select(x => x != 0);

            var hasStagedChanges = TeamService.Changes.WhenAnyValue(x => x.StagedCount)
                                              .Select(x => x != 0);

            // Can only pop a stash if it has items and there are no staged changes
            var canExecute = Observable.CombineLatest(stashHasAnyItems,
                                                      hasStagedChanges,
                                                      (x, y) => x && !y);

            // PopAsync is called with no stash, so it pops the stash at index 0.
            var command = ReactiveCommand.CreateFromTask(() => PopAsync(), canExecute);
            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Pull needs a profile, at least one remote, a selected branch with a non-empty
        /// tracked-branch name, and that branch not detached. For example, with two remotes and a
        /// branch tracking origin/main that is not detached, all five inputs are true.
        /// CombineLatest emits nothing until every input has produced a value.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreatePullCommand()
        {
            var profileSelected = this.WhenAnyValue(x => x.ActiveProfile).SelectNotNull();
            var hasRemote = this.WhenAnyValue(x => x.RemoteCount).SelectNotZero();
            var branchSelected = this.WhenAnyValue(x => x.ActiveBranch).SelectNotNull();
            // A property chain emits when ActiveBranch is replaced as well as when the nested
            // property changes.
            var hasUpstream = this.WhenAnyValue(x => x.ActiveBranch.TrackedBranchCanonicalName)
                                  .SelectNotNullOrEmpty();
            var isDetached = this.WhenAnyValue(x => x.ActiveBranch.IsDetached);

            var canPull = profileSelected.CombineLatest(hasRemote,
                                                        branchSelected,
                                                        hasUpstream,
                                                        isDetached,
                                                        (a, b, c, d, e) => a & b & c & d & !e);

            var command = ReactiveCommand.CreateFromTask(OnPull, canPull);
            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Pulls into the head branch and acts on the merge status. Fast-forward and
        /// non-fast-forward fall through to a success message and a document reload. Up-to-date or
        /// a null result only report that nothing changed. Conflicts raise a warning naming the
        /// tracked branch and the local branch, and any other status returns silently.
        /// </summary>
        private async Task OnPull()
        {
            try
            {
                // Throws a VersionControlException when there is no head, which the catch below
                // turns into an error message.
                var branch = TeamService.Branches.Head ?? throw NoBranchSelectedException();
                var result = await TeamService.PullAsync();

                switch (result?.Status)
                {
                    case GitMergeStatus.FastForward:
                    case GitMergeStatus.NonFastForward:
                        break;

                    case GitMergeStatus.UpToDate:
                    case null:
                        ShowStatusMessage("Already up to date.");
                        return;

                    case GitMergeStatus.Conflicts:
                        ShowWarning($"There were conflicts merging {branch.TrackedBranchFriendlyName} into {branch} that must be resolved manually.");
                        return;

                    default:
                        return;
                }

                ShowStatusMessage("Pulled successfully");
                // Tracked documents are reloaded only after a merge changed something; the early
                // returns above skip this step.
                await DocumentManager.ReloadAllTrackedDocumentsAsync(false);
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Pops the given stash, or the stash at index 0 when none is given. ValueOrThrow calls
        /// NoStashesException when index 0 is missing. Only RunbookStudioException is caught and
        /// shown.
        /// </summary>
        private async Task PopAsync(GitStash? stash = null)
        {
            try
            {
                stash ??= TeamService.Stashes.Lookup(0)
                                     .ValueOrThrow(NoStashesException);

                TeamService.Stashes.Pop(stash);
                // The reload runs after the pop and before the status message, so open tracked
                // documents are refreshed first.
                await DocumentManager.ReloadAllTrackedDocumentsAsync(false);
                ShowStatusMessage("Popped stash " + stash.CanonicalName);
            }
            catch (RunbookStudioException e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Push needs a profile, a remote, and a selected branch that is not detached. Unlike Pull,
        /// it does not need an upstream, because OnPush can set one.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreatePushCommand()
        {
            var profileSelected = this.WhenAnyValue(x => x.ActiveProfile).SelectNotNull();
            var hasRemote = this.WhenAnyValue(x => x.RemoteCount).Select(x => x != 0);
            var branchSelected = this.WhenAnyValue(x => x.ActiveBranch).SelectNotNull();
            var isDetached = this.WhenAnyValue(x => x.ActiveBranch.IsDetached);

            var canPush = profileSelected.CombineLatest(hasRemote,
                                                        branchSelected,
                                                        isDetached,
                                                        (a, b, c, d) => a & b & c & !d);

            var command = ReactiveCommand.CreateFromTask(OnPush, canPush);
            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Pushes the head branch in three stages: make sure it has an upstream, stop if it is
        /// behind, then push under a busy overlay. Only VersionControlException is caught and
        /// shown.
        /// </summary>
        private async Task OnPush()
        {
            try
            {
                var branch = TeamService.Branches.Head ?? throw NoBranchSelectedException();
                var upstreamName = branch.TrackedBranchCanonicalName;

                // Set Upstream
                if (upstreamName.IsNullOrEmpty() || !TeamService.Branches.Lookup(upstreamName).HasValue)
                {
                    branch = SetUpstreamBranch(branch);

                    // Cancelled
                    if (branch is null)
                    {
                        return;
                    }
                }

                // Pull First
                if (branch.BehindBy > 0)
                {
                    DialogService.Team.ShowForcePushDialog(branch);
                    return;
                }

                // Push
                using (ShowBusyOverlay($"Pushing {branch} to {branch.RemoteName}"))
                {
                    await TeamService.PushAsync(branch);
                    ShowStatusMessage($"Pushed {branch} successfully.");
                }
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Enabled only with an active document; the active document is passed to SaveAs.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateSaveAsCommand()
        {
            var documentSelected = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                                       .SelectNotNull();

            var command = ReactiveCommand.Create(() =>
            {
                var openDocument = DocumentManager.ActiveDocument ?? throw NoDocumentSelectedException();
                DocumentManager.SaveAs(openDocument);
            }, documentSelected);

            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Save is enabled only while an active document exists and reports IsChanged.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateSaveCommand()
        {
            var hasActiveDocument = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument)
                                        .SelectNotNull();

            // Through the property chain, this follows the IsChanged flag of whichever document is
            // active and re-emits when the active document is replaced.
            var activeDocumentIsChanged = this.WhenAnyValue(x => x.DocumentManager.ActiveDocument.IsChanged);

            var canSave = Observable.CombineLatest(hasActiveDocument,
                                                   activeDocumentIsChanged,
                                                   (isActive, isChanged) => isActive && isChanged);

            var command = ReactiveCommand.Create(() =>
            {
                var openDocument = DocumentManager.ActiveDocument ?? throw NoDocumentSelectedException();
                DocumentManager.Save(openDocument);
            }, canSave);

            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Enabled while the service has an active repository; opens the history dialog.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateShowHistoryCommand()
        {
            var repositorySelected = this.WhenAnyValue(x => x.TeamService.ActiveRepository)
                                         .SelectNotNull();

            var command = ReactiveCommand.Create(DialogService.Team.ShowHistoryDialog, repositorySelected);
            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Enabled while signed out. Exceptions from ConnectToAzure arrive through ThrownExceptions
        /// and are shown with a "Failed to connect to Azure." prefix.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateSignInCommand()
        {
            var isSignedOut = this.WhenAnyValue(x => x.AzureService.IsSignedIn)
                                  .SelectInverse();

            var command = ReactiveCommand.Create(AzureService.ConnectToAzure, isSignedOut);
            command.ThrownExceptions.Subscribe(e => ShowError("Failed to connect to Azure. " + e.Message));
            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Enabled while signed in; runs DisconnectFromAzure.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateSignOutCommand()
        {
            var isSignedIn = this.WhenAnyValue(x => x.AzureService.IsSignedIn);
            var command = ReactiveCommand.Create(() =>
            {
                AzureService.DisconnectFromAzure();
            }, isSignedIn);

            return command.DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Stash is enabled when a profile is selected and at least one file has changed. This
        /// count comes from its own connection to the changes list, not from _hasChanges.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateStashCommand()
        {
            var profileSelected = this.WhenAnyValue(x => x.ActiveProfile).SelectNotNull();
            var hasChanges = TeamService.Changes.Connect(x => x.Status != GitFileStatus.Unaltered)
                                        .ForAggregation()
                                        .Count()
                                        .SelectNotZero();

            var canExecute = Observable.CombineLatest(profileSelected, hasChanges, (x, y) => x && y)
                                       .ObserveOnMainThread();

            var command = ReactiveCommand.Create(() =>
            {
                // Any unsaved tracked document blocks the stash with an info message, and no
                // dialog is shown.
                var anyDocumentIsChanged = DocumentManager.GetTrackedDocuments()
                                                          .Any(x => x.IsChanged);

                if (anyDocumentIsChanged)
                {
                    ShowInfo("You must save your runbooks before creating a stash.");
                    return;
                }

                // A status message appears only when the dialog returns a stash.
                var stash = DialogService.ShowAddStashDialog();
                if (stash.HasValue)
                {
                    ShowStatusMessage("Created stash " + stash.Value.CanonicalName);
                }
            }, canExecute);

            return command.DisposeWith(_cleanUp);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// When the dialog returns a profile, it becomes active once it appears in the profile
        /// list.
        /// </summary>
        private void OnAddGitProfile()
        {
            var profile = DialogService.ShowAddOrUpdateGitProfileDialog();

            if (profile.HasValue)
            {
                SelectProfileWhenLoaded(profile.Value);
            }
        }

        /// <summary>
        /// Closes all documents first. The main window closes only if the document count is zero
        /// afterwards; any document still open keeps the application running.
        /// </summary>
        private void OnExit()
        {
            DocumentManager.CloseAllDocuments();

            if (DocumentManager.Documents.Count == 0)
            {
                Application.Current.MainWindow?.Close();
            }
        }

        /// <summary>
        /// The dialog view model is created on each call and disposed by the using declaration
        /// after ShowDialog returns. The certificate and credential dialogs also receive the active
        /// automation account.
        /// </summary>
        private void OnNewCertificateAsset()
        {
            using var vm = _viewModelFactory.AddAutomationCertificateViewModel(AzureService.ActiveAutomationAccount);
            DialogService.ShowDialog(vm);
        }

        private void OnNewConnectionAsset()
        {
            using var vm = _viewModelFactory.AddOrUpdateAutomationConnectionViewModel();
            DialogService.ShowDialog(vm);
        }

        private void OnNewCredentialAsset()
        {
            using var vm = _viewModelFactory.AddOrUpdateAutomationCredentialViewModel(AzureService.ActiveAutomationAccount);
            DialogService.ShowDialog(vm);
        }

        private void OnNewScheduleAsset()
        {
            using var vm = _viewModelFactory.AddAutomationScheduleViewModel();
            DialogService.ShowDialog(vm);
        }

        private void OnNewVariableAsset()
        {
            using var vm = _viewModelFactory.AddOrUpdateAutomationVariableViewModel();
            DialogService.ShowDialog(vm);
        }

        /// <summary>
        /// A null or empty path from the folder dialog is ignored. Version-control errors while
        /// opening are shown as messages instead of propagating.
        /// </summary>
        private void OnOpenRepository()
        {
            try
            {
                var path = DialogService.ShowOpenFolderDialog();
                if (!string.IsNullOrEmpty(path))
                {
                    TeamService.OpenRepository(path);
                }
            }
            catch (VersionControlException e)
            {
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Reopens the newly active repository through the team service. A null repository is
        /// ignored, and version-control errors are shown.
        /// </summary>
        private void OnRepositoryChanged()
        {
            if (ActiveRepository is null)
            {
                return;
            }

            try
            {
                TeamService.OpenRepository(ActiveRepository);
            }
            catch (VersionControlException ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Empties the selection of a graphical active document before the smart connections dialog
        /// opens.
        /// </summary>
        private void OnSmartConnections()
        {
            if (DocumentManager.ActiveDocument is IGraphicalRunbookViewModel graphicalRunbook)
            {
                graphicalRunbook.SelectedElements = [];
            }

            DialogService.ShowSmartConnectionsDialog();
        }

        #endregion

        /// <summary>
        /// Returns the exception instead of throwing it, so callers can use it in a throw
        /// expression after ??.
        /// </summary>
        private static Exception NoBranchSelectedException()
        {
            return new VersionControlException("You must select a branch first.");
        }

        /// <summary>
        /// Watches the profile list for the given name and assigns each current value to
        /// ActiveProfile on the main thread. Replacing _profileSelector's disposable ends any
        /// earlier watch.
        /// </summary>
        private void SelectProfileWhenLoaded(GitProfile profile)
        {
            _profileSelector.Disposable = TeamService.Profiles.Watch(profile.ProfileName)
                                                     .ObserveOn(RxSchedulers.MainThreadScheduler)
                                                     .Subscribe(change => ActiveProfile = change.Current);
        }

        /// <summary>
        /// Thrown by the document commands when no runbook is active at execution time.
        /// </summary>
        private static Exception NoDocumentSelectedException()
        {
            return new RunbookStudioException("No runbooks are open");
        }

        /// <summary>
        /// Passed as a factory to ValueOrThrow, so this exception is built only when index 0 is
        /// missing.
        /// </summary>
        private static Exception NoStashesException()
        {
            return new VersionControlException("Could not find stash with index 0.");
        }

        /// <summary>
        /// Shows the upstream dialog and returns its branch, or null when the dialog returns no
        /// value; OnPush treats null as a cancelled push.
        /// </summary>
        private GitBranch? SetUpstreamBranch(GitBranch branch)
        {
            var result = DialogService.Team.ShowSetUpstreamBranchDialog(branch);
            return result.ValueOrDefault();
        }
    }
}
