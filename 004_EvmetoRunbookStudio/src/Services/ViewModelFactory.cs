/*
 * Builds the view models the application shows. Each view model's constructor receives the
 * services it needs and, where that view model creates children, this factory itself. Services
 * come from Splat's global Locator.Current through the private GetService helper, either through
 * static properties that look the service up again on every read or through local lookups inside a
 * method. A missing registration throws RunbookStudioException at the point of use. Many methods
 * dispatch on the runtime type of a model or view model, such as activities, data sources,
 * conditions, runbooks, branches and file-system nodes, so callers can pass a base type. The
 * CreateTaskViewModel overloads build property panels as GroupCollectionViewModel instances, and
 * the parent's SelectedGroupIndex is applied to them after every group has been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Microsoft.EntityFrameworkCore;
using Splat;
using Evmeto.RunbookStudio.VersionControl;
using FluentValidation;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// A centralized factory for resolving and creating view models.
///
/// The lifetime of this instance is designed to match Shell lifetime. View models are created via
/// constructor injection rather than through service location. This creates a natural correspondence
/// between view model capabilities and their dependencies. If a particular view model needs an additional
/// service (e.g. IAzureService) it can simply be added as a constructor parameter.
///
/// For view models that need to create other view models (e.g.  DataSourceViewModel creates different
/// view model based on the extent of its DataSource content), the factory is also provided. This means view models
/// generally don't need a reference to any of the individual services -- only the factory which can be used to create
/// the remaining view models as-needed. This streamlines the design and also makes unit tests more convenient,
/// since view models can be constructed as needed with exactly the required dependencies provided.
/// </summary>
public sealed class ViewModelFactory : IViewModelFactory
{
    // Initialization of IAzureResourceRegistry can be a very slow and blocking operation.
    // The UI thread might block for a while before renders UX until IAzureResourceRegistry is resolved
    // by this field initializer. As a way to speed up UI rendering we should initialize this object first.
    // This code is not ideal, but unfortunately there is no async initializers in .NET.
    // The decision to retrieve IAzureResourceRegistry in this class is made to not depend on Azure code.
    // It's possible that other view models in the file also require a bit of optimization.
    public IAzureResourceRegistry AzureResourceRegistry =  GetService<IAzureResourceRegistry>();

    private readonly IReadonlyDependencyResolver _serviceProvider;

    /// <summary>
    /// Rejects a null resolver with ArgumentNullException. Instance field initializers run before a
    /// constructor body, so AzureResourceRegistry has already been resolved, or its lookup has
    /// already thrown, by the time this check runs.
    /// </summary>
    public ViewModelFactory(IReadonlyDependencyResolver serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Each read of one of these expression-bodied properties calls GetService again and keeps
    /// nothing. A method that reads MessageService twice therefore does two lookups and uses
    /// whatever the locator returns each time. The public ones can be read without a factory
    /// instance.
    /// </summary>
    public static IRunbookSerializer RunbookSerializer => GetService<IRunbookSerializer>();

    public static ITeamService TeamService => GetService<ITeamService>();
    public static ITenantService TenantService => GetService<ITenantService>();
    public static IUserOptions UserOptions => GetService<IUserOptions>();

    /// <summary>
    /// The lookup asks the locator for the concrete AutomationDbContextFactory type, not for
    /// IDbContextFactory&lt;AutomationDbContext&gt;. It succeeds only if something is registered
    /// under that concrete type, and the result is then exposed through the interface.
    /// </summary>
    private static IDbContextFactory<AutomationDbContext> AutomationDbContextFactory =>
        GetService<AutomationDbContextFactory>();

    private static IAzureService AzureService => GetService<IAzureService>();

    private static IDialogService DialogService => GetService<IDialogService>();

    private static IDiscoveryService DiscoveryService => GetService<IDiscoveryService>();

    private static IDocumentManager DocumentManager => GetService<IDocumentManager>();

    private static IFileService FileService => GetService<IFileService>();

    private static ILicenseService LicenseService => GetService<ILicenseService>();

    /// <summary>
    /// Resolved by the concrete MainDbContextFactory type, in the same way as the automation
    /// context factory above, and exposed through the generic EF Core factory interface.
    /// </summary>
    private static IDbContextFactory<MainDbContext> MainDbContextFactory =>
        GetService<MainDbContextFactory>();

    private static IMessageService MessageService => GetService<IMessageService>();

    private static ISmartConnectionService SmartConnectionService => GetService<ISmartConnectionService>();

    /// <inheritdoc />
    public AutomationJobScheduleViewModel AutomationJobScheduleViewModel(AutomationJobSchedule jobSchedule)
    {
        // Automation asset services such as this one are resolved inside the method rather than
        // through a static property. Each new view model gets whatever the locator returns at that
        // moment. Passing this lets the job schedule view model ask the factory for further view
        // models.
        var jobScheduleService = GetService<IAutomationJobScheduleService>();
        return new AutomationJobScheduleViewModel(jobSchedule, jobScheduleService, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public AboutViewModel AboutViewModel()
    {
        // Needs no factory reference, so it is given only the file and message services.
        return new AboutViewModel(FileService, MessageService);
    }

    /// <inheritdoc />
    public AccountMenuViewModel AccountMenuViewModel()
    {
        // The account menu gets the Azure and tenant services but no factory, so it cannot create
        // child view models through this class.
        return new AccountMenuViewModel(DialogService, AzureService, TenantService);
    }

    /// <inheritdoc />
    public ActiveRepositoryViewModel ActiveRepositoryViewModel()
    {
        // Passing this lets the active repository view model build its own children, while the
        // license service is handed over directly.
        return new ActiveRepositoryViewModel(LicenseService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public ActivityPropertiesViewModel ActivityPropertiesViewModel(IActivityViewModel parent)
    {
        // The parent activity view model is passed through unchanged, and the message service is
        // the only service it receives.
        return new ActivityPropertiesViewModel(parent, MessageService);
    }

    /// <inheritdoc />
    public AddAnnotatedGitTagViewModel AddAnnotatedGitTagViewModel(string objectish)
    {
        // The objectish string is passed through unchanged. Only TeamService.Tags is given to the
        // view model, not the whole team service.
        return new AddAnnotatedGitTagViewModel(objectish, MessageService, TeamService.Tags);
    }

    /// <inheritdoc />
    public AddGitBranchFromTagViewModel AddGitBranchFromTagViewModel(GitTag tag)
    {
        // Gets both the branch and the tag sub-services of TeamService plus the source tag,
        // because a branch is created starting from that tag.
        return new AddGitBranchFromTagViewModel(MessageService, TeamService.Branches, TeamService.Tags, tag);
    }

    /// <inheritdoc />
    public AddGitBranchHereViewModel AddGitBranchHereViewModel(GitCommit gitCommit)
    {
        // Only the commit's Id reaches the view model, not the GitCommit object, together with the
        // branch sub-service.
        return new AddGitBranchHereViewModel(gitCommit.Id, MessageService, TeamService.Branches);
    }

    /// <inheritdoc />
    public AddGitBranchViewModel AddGitBranchViewModel(GitBranch branch)
    {
        // Only TeamService.Branches is passed, so this view model works against the branch part of
        // the team service.
        return new AddGitBranchViewModel(branch, MessageService, TeamService.Branches);
    }

    /// <inheritdoc />
    public AddGitStashViewModel AddGitStashViewModel()
    {
        // Takes the document manager as well as the whole team service, so a stash can relate to
        // the documents currently open.
        return new AddGitStashViewModel(DocumentManager, MessageService, TeamService);
    }

    /// <inheritdoc />
    public AddOrUpdateGitProfileViewModel AddOrUpdateGitProfileViewModel(GitProfile profile = null)
    {
        // The profile defaults to null when omitted and is passed through unchanged. The same view
        // model type is built for both the add and the update call, and the view model is left to
        // tell the two apart.
        return new AddOrUpdateGitProfileViewModel(MessageService, TeamService.Profiles, profile);
    }

    /// <inheritdoc />
    public AddOrUpdateGitRemoteViewModel AddOrUpdateGitRemoteViewModel(GitRemote remote)
    {
        // Unlike the profile overload, the remote has no default and the whole TeamService is
        // passed, not one sub-service.
        return new AddOrUpdateGitRemoteViewModel(TeamService, MessageService, remote);
    }

    /// <inheritdoc />
    public AddOrUpdateJobScheduleViewModel AddOrUpdateJobScheduleViewModel(AutomationRunbook runbook)
    {
        var jobScheduleService = GetService<IAutomationJobScheduleService>();
        var scheduleService = GetService<IAutomationScheduleService>();
        // Used when starting from a runbook. No existing job schedule is passed, so the view model
        // gets only the runbook and the two schedule-related services.
        return new AddOrUpdateJobScheduleViewModel(runbook, jobScheduleService, scheduleService, MessageService);
    }

    /// <inheritdoc />
    public AddOrUpdateJobScheduleViewModel AddOrUpdateJobScheduleViewModel(AutomationJobSchedule jobSchedule)
    {
        var jobScheduleService = GetService<IAutomationJobScheduleService>();
        var scheduleService = GetService<IAutomationScheduleService>();
        // Takes the runbook from the schedule itself and passes the schedule as the last argument.
        // The overload above, which starts from a runbook, leaves that argument out.
        return new AddOrUpdateJobScheduleViewModel(jobSchedule.Runbook, jobScheduleService, scheduleService,
            MessageService, jobSchedule);
    }

    /// <inheritdoc />
    public AddAutomationScheduleViewModel AddAutomationScheduleViewModel(AutomationAccount account = null)
    {
        // The ??= operator evaluates its right side only when account is null. If a caller passes
        // an account, the active automation account is never read. If the caller passes nothing
        // and no account is active, InvalidOperationException is thrown before any service lookup.
        account ??= AzureService.ActiveAutomationAccount ??
                    throw new InvalidOperationException("No active automation account available.");

        // Resolved only after the account check, so a missing active account fails before the
        // schedule service lookup is attempted.
        var scheduleService = GetService<IAutomationScheduleService>();
        return new AddAutomationScheduleViewModel(account, scheduleService, MessageService);
    }

    /// <inheritdoc />
    public UpdateScheduleAssetViewModel UpdateScheduleAssetViewModel(AutomationSchedule scheduleAsset)
    {
        var scheduleService = GetService<IAutomationScheduleService>();
        // Edits an existing schedule asset, so it gets that asset rather than an account.
        return new UpdateScheduleAssetViewModel(scheduleAsset, scheduleService, MessageService);
    }

    /// <inheritdoc />
    public AddOrUpdateTenantViewModel CreateAddOrUpdateTenantViewModel(Tenant tenant = null)
    {
        // Tenant is set through an object initializer, so it is assigned after the constructor has
        // run. Passing null, the default, leaves the property null.
        return new AddOrUpdateTenantViewModel(UserOptions, FileService, MessageService, TenantService)
        {
            Tenant = tenant
        };
    }

    /// <inheritdoc />
    public AddOrUpdateWebhookViewModel UpdateAutomationWebhookViewModel(AutomationWebhook webhook)
    {
        var webhookService = GetService<IAutomationWebhookService>();
        // Editing an existing webhook: the runbook is taken from webhook.Runbook and the webhook
        // itself is passed as the last argument.
        return new AddOrUpdateWebhookViewModel(webhook.Runbook, webhookService, MessageService, webhook);
    }

    /// <inheritdoc />
    public AddOrUpdateWebhookViewModel UpdateWebhookViewModel(AutomationRunbook runbook, Uri uri)
    {
        var webhookService = GetService<IAutomationWebhookService>();
        // This overload builds the same view model type from a runbook and a Uri instead of an
        // existing webhook object.
        return new AddOrUpdateWebhookViewModel(runbook, webhookService, MessageService, uri);
    }

    /// <inheritdoc />
    public AddRunbookViewModel AddRunbookViewModel(string location, string author)
    {
        // Location and author are passed through as given, together with the serializer and
        // document manager.
        return new AddRunbookViewModel(location, author, RunbookSerializer, DocumentManager, MessageService, UserOptions);
    }

    /// <inheritdoc />
    public AddSmartConnectionViewModel AddSmartConnectionViewModel()
    {
        // The parameterless form gives no connection type. CreateAddSmartConnectionViewModel
        // further down builds the same type with a chosen SmartConnectionType.
        return new AddSmartConnectionViewModel(DiscoveryService.Connections, MessageService, TenantService, this);
    }

    /// <inheritdoc />
    public AddGitTagViewModel AddGitTagViewModel(string objectish)
    {
        // The same inputs as AddAnnotatedGitTagViewModel: the objectish string and the tag
        // sub-service.
        return new AddGitTagViewModel(objectish, MessageService, TeamService.Tags);
    }

    /// <inheritdoc />
    public AutomationAccountViewModel AutomationAccountViewModel(SubscriptionViewModel parent, AutomationAccount account)
    {
        var automationAccountService = GetService<IAutomationAccountService>();
        // The parent subscription view model is passed along with the account, so the account node
        // can refer to the subscription it sits under.
        return new AutomationAccountViewModel(parent, account, automationAccountService, AzureService, MessageService, this);
    }

    /// <inheritdoc />
    public AutomationCertificateCollectionViewModel AutomationCertificateCollectionViewModel(AutomationAccount account)
    {
        var automationCertificateService = GetService<IAutomationCertificateService>();
        // The certificate collection gets the dialog and file services as well as the document
        // manager, and it gets the factory so it can create per-certificate view models.
        return new AutomationCertificateCollectionViewModel(account, automationCertificateService, DocumentManager,
            DialogService, FileService, MessageService, this);
    }

    /// <inheritdoc />
    public CloneFromAzureViewModel CloneFromAzureViewModel()
    {
        // The clone-from view models for the various hosts below receive exactly the same four
        // services.
        return new CloneFromAzureViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneFromBitbucketViewModel CloneFromBitbucketViewModel()
    {
        return new CloneFromBitbucketViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneFromGitHubEnterpriseViewModel CloneFromGitHubEnterpriseViewModel()
    {
        return new CloneFromGitHubEnterpriseViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneFromGitHubViewModel CloneFromGitHubViewModel()
    {
        return new CloneFromGitHubViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneFromGitLabOnPremViewModel CloneFromGitLabOnPremViewModel()
    {
        return new CloneFromGitLabOnPremViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneFromGitLabViewModel CloneFromGitLabViewModel()
    {
        return new CloneFromGitLabViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneFromUriViewModel CloneFromUriViewModel()
    {
        return new CloneFromUriViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public CloneRepositoryViewModel CloneRepositoryViewModel()
    {
        // The clone view model gets only the factory. Any host-specific clone view model it shows
        // has to come from the CloneFrom methods above through this reference.
        return new CloneRepositoryViewModel(this);
    }

    /// <inheritdoc />
    public CloudViewModel CloudViewModel()
    {
        // The cloud tree root receives the factory so it can build SubscriptionViewModel children
        // through SubscriptionViewModel below.
        return new CloudViewModel(AzureService, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public CodeActivityCodeViewModel CodeActivityCodeViewModel(ICodeActivityViewModel parent)
    {
        // Called from the code-activity panel built in
        // CreateTaskViewModel(ICodeActivityViewModel), where it becomes the second group.
        return new CodeActivityCodeViewModel(parent, FileService, MessageService);
    }

    /// <inheritdoc />
    public CodeViewerViewModel CodeViewerViewModel(ICodeGenerator codeProvider)
    {
        // Any ICodeGenerator can be shown. The view model receives it as its code provider.
        return new CodeViewerViewModel(codeProvider, FileService, MessageService);
    }

    /// <inheritdoc />
    public CommitChangesViewModel CommitChangesViewModel()
    {
        return new CommitChangesViewModel(DialogService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public AutomationConnectionCollectionViewModel AutomationConnectionCollectionViewModel(AutomationAccount account)
    {
        var connectionService = GetService<IAutomationConnectionService>();
        // Builds the connection collection for one account. Passing this lets it create connection
        // editors through the AddOrUpdateAutomationConnection methods.
        return new AutomationConnectionCollectionViewModel(account, connectionService, DocumentManager,
            DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public CopySmartConnectionViewModel CopySmartConnectionViewModel(SmartConnection connection)
    {
        // A null connection is rejected here with an argument exception before DiscoveryService is
        // looked up.
        Ensure.That(connection, nameof(connection)).IsNotNull();
        return new CopySmartConnectionViewModel(connection, DiscoveryService.Connections, MessageService, TenantService, this);
    }

    /// <inheritdoc />
    public AutomationCredentialCollectionViewModel AutomationCredentialCollectionViewModel(AutomationAccount account)
    {
        var automationCredentialService = GetService<IAutomationCredentialService>();
        return new AutomationCredentialCollectionViewModel(account, automationCredentialService, DocumentManager,
            DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public CustomParametersViewModel CustomParametersViewModel(IParameterizedActivityViewModel parent)
    {
        // Shared by the smart and command activity panels built in CreateTaskViewModel, where it
        // sits in different positions.
        return new CustomParametersViewModel(parent, MessageService);
    }

    /// <inheritdoc />
    public DefaultDesignerViewModel DefaultDesignerViewModel()
    {
        // The fallback panel used by CreateTaskViewModel(IActivityViewModel) when the activity
        // type matches none of its cases.
        return new DefaultDesignerViewModel(MessageService);
    }

    /// <inheritdoc />
    public DiagnosticsViewModel DiagnosticsViewModel(string diagnostics)
    {
        // The diagnostics text is passed as given, and it comes after the services in the argument
        // order.
        return new DiagnosticsViewModel(MessageService, FileService, diagnostics);
    }

    /// <inheritdoc />
    public DiscoveryViewModel DiscoveryViewModel(ISmartActivityViewModel parent)
    {
        // Added to a smart activity's panel only when that activity has a connection type.
        // CreateTaskViewModel(ISmartActivityViewModel) makes this choice.
        return new DiscoveryViewModel(parent, DiscoveryService.Connections, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public EmptyStringConstantValueDataSourceViewModel EmptyStringConstantValueDataSourceViewModel()
    {
        // CreateDataSourceViewModel builds this type directly for
        // EmptyStringConstantValueDataSource instead of calling this method.
        return new EmptyStringConstantValueDataSourceViewModel(MessageService);
    }

    /// <inheritdoc />
    public ExplorerViewModel ExplorerViewModel()
    {
        return new ExplorerViewModel(MessageService, this);
    }

    /// <inheritdoc />
    public ExportSmartConnectionsViewModel ExportSmartConnectionsViewModel()
    {
        // Gets the smart connection collection from the discovery service and the tenant service,
        // the same inputs as SmartConnectionsViewModel apart from the order.
        return new ExportSmartConnectionsViewModel(DiscoveryService.Connections, DialogService, MessageService, TenantService);
    }

    /// <inheritdoc />
    public FavoriteActivityViewModel FavoriteActivityViewModel(FavoriteActivity favorite)
    {
        // Needs both the document manager and the discovery service, so a favourite activity can
        // be resolved and placed into an open document.
        return new FavoriteActivityViewModel(favorite, DocumentManager, DiscoveryService, MessageService);
    }

    /// <inheritdoc />
    public FileChangesViewModel FileChangesViewModel()
    {
        // Gets the license service as well as the team services, and gets the factory so it can
        // build FileChangeViewModel entries per status entry.
        return new FileChangesViewModel(DialogService, DocumentManager, LicenseService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public FileChangeViewModel FileChangeViewModel(FileStatusEntry statusEntry)
    {
        return new FileChangeViewModel(statusEntry, DialogService, DocumentManager, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public FileSystemInfoViewModel FileSystemInfoViewModel(Node<GitFileSystemInfo, string> node, IWorkingDirectoryViewModel parent)
    {
        // Checked before node.Item is read, so a null node gives an argument exception rather than
        // a NullReferenceException.
        Ensure.That(node, nameof(node)).IsNotNull();

        // Files and directories get different view model types and different services. A file gets
        // only TeamService.Changes, while a directory gets the full TeamService and the factory,
        // so it can create child nodes by calling this method again for each entry.
        if (!node.Item.IsDirectory)
        {
            return new FileInfoViewModel(node, parent, DocumentManager, FileService, TeamService.Changes, MessageService);
        }
        else
        {
            return new DirectoryInfoViewModel(node, parent, DialogService, FileService, MessageService, TeamService, this);
        }
    }

    /// <inheritdoc />
    public ForcePushViewModel ForcePushViewModel(GitBranch branch)
    {
        return new ForcePushViewModel(MessageService, TeamService, branch);
    }

    /// <inheritdoc />
    public GitBranchesViewModel GitBranchesViewModel()
    {
        return new GitBranchesViewModel(DialogService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public TreeNodeViewModel CreateGitBranchViewModel(GitBranch branch)
    {
        // Rejected before IsRemote is read, so a null branch fails with an argument exception.
        Ensure.That(branch, nameof(branch)).IsNotNull();

        // A local branch's view model also gets the document manager; a remote one does not. Both
        // types are returned as TreeNodeViewModel, so callers see one type.
        if (!branch.IsRemote)
        {
            return new GitBranchViewModel(branch, DialogService, DocumentManager, MessageService, TeamService);
        }
        else
        {
            return new GitRemoteBranchViewModel(branch, DialogService, MessageService, TeamService);
        }
    }

    /// <inheritdoc />
    public GitChangeEntryViewModel GitChangeEntryViewModel(GitCommit commit, GitChangeEntry changeEntry)
    {
        // Receives the runbook serializer and the factory as well as the file services, the same
        // pair of extra inputs MergeConflictViewModel gets.
        return new GitChangeEntryViewModel(commit, changeEntry, DialogService, DocumentManager, FileService,
            TeamService, RunbookSerializer, this);
    }

    /// <inheritdoc />
    public GitCommitDetailsViewModel GitCommitDetailsViewModel(GitCommit commit)
    {
        // The commit details view gets only the team service and the factory, so it builds its
        // child entries, such as GitChangeEntryViewModel, through this class.
        return new GitCommitDetailsViewModel(commit, TeamService, this);
    }

    /// <inheritdoc />
    public GitCommitSummaryViewModel GitCommitSummaryViewModel(GitCommit commit)
    {
        return new GitCommitSummaryViewModel(commit, DialogService, DocumentManager, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public GitHistoryViewModel GitHistoryViewModel()
    {
        // Passing this lets the history view build commit summary and detail view models.
        return new GitHistoryViewModel(MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public GitAuthenticationMenuViewModel GitAuthenticationMenuViewModel()
    {
        return new GitAuthenticationMenuViewModel(this, MessageService);
    }

    /// <inheritdoc />
    public RunbookStudioView CreateGitHostProfileViewModel(GitProvider provider)
    {
        // Azure DevOps, Bitbucket, GitLab and other Git servers use the advanced authentication
        // screen (host and token), and GitHub uses the basic one. Any other provider throws
        // ArgumentException.
        switch (provider)
        {
            case GitProvider.AzureDevOps:
            case GitProvider.Generic:
            case GitProvider.Bitbucket:
            case GitProvider.GitLab:
                // Every case in this group builds the advanced view model with the same arguments.
                // The provider value is passed through, so that view model can still tell the four
                // apart.
                return new AdvancedGitAuthenticationViewModel(provider, DialogService, MessageService, TeamService);
            case GitProvider.GitHub:
                return new BasicGitAuthenticationViewModel(provider, DialogService, MessageService, TeamService);
            default:
                throw new ArgumentException($"The git hosting provider '{provider} is not supported.'");
        }
    }

    /// <inheritdoc />
    public GitProfilesViewModel GitProfilesViewModel()
    {
        // The profile list gets the factory so it can build GitProfileViewModel and
        // AddOrUpdateGitProfileViewModel instances.
        return new GitProfilesViewModel(DialogService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public GitProfileViewModel GitProfileViewModel(GitProfile profile)
    {
        // Gets only the team service, with no message or dialog service.
        return new GitProfileViewModel(profile, TeamService);
    }

    /// <inheritdoc />
    public GitRemotesViewModel GitRemotesViewModel()
    {
        return new GitRemotesViewModel(DialogService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public GitRemoteViewModel GitRemoteViewModel(GitRemote remote)
    {
        return new GitRemoteViewModel(remote, DialogService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public GitRepositoryGroupViewModel GitRepositoryGroupViewModel(IGroup<GitRepository, string, RecentlyUsedStatus> group)
    {
        // The group is a DynamicData IGroup keyed by string with a RecentlyUsedStatus key. It is
        // handed over together with the factory, so the group can create GitRepositoryViewModel
        // children.
        return new GitRepositoryGroupViewModel(group, this);
    }

    /// <inheritdoc />
    public GitRepositoryListViewModel GitRepositoryListViewModel()
    {
        return new GitRepositoryListViewModel(DialogService, TeamService, this);
    }

    /// <inheritdoc />
    public GitRepositoryViewModel GitRepositoryViewModel(GitRepository repository)
    {
        return new GitRepositoryViewModel(repository, DialogService, FileService, TeamService);
    }

    /// <inheritdoc />
    public GitStashesViewModel GitStashesViewModel()
    {
        // The stash list gets the document manager and the factory, the same document manager its
        // GitStashViewModel children receive.
        return new GitStashesViewModel(DialogService, DocumentManager, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public GitStashViewModel GitStashViewModel(GitStash stash)
    {
        return new GitStashViewModel(stash, DocumentManager, MessageService, TeamService);
    }

    /// <inheritdoc />
    public GitTagsViewModel GitTagsViewModel()
    {
        return new GitTagsViewModel(MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public GitTagViewModel GitTagViewModel(GitTag tag)
    {
        return new GitTagViewModel(tag,  DialogService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public IDialogViewModel CreateImportSmartConnectionsViewModel()
    {
        // Returned as IDialogViewModel, so callers only get the dialog contract, though a concrete
        // ImportSmartConnectionsViewModel is built.
        return new ImportSmartConnectionsViewModel(DiscoveryService.Connections, DialogService, MessageService);
    }

    /// <inheritdoc />
    public InitGitRepositoryViewModel InitGitRepositoryViewModel()
    {
        return new InitGitRepositoryViewModel(DialogService, FileService, MessageService, TeamService);
    }

    /// <inheritdoc />
    public JobScheduleListViewModel JobScheduleListViewModel(AutomationRunbook runbook)
    {

        var jobScheduleService = GetService<IAutomationJobScheduleService>();
        // Also used as the second group of the runbook panel in
        // CreateTaskViewModel(AutomationRunbookViewModel).
        return new JobScheduleListViewModel(runbook, jobScheduleService, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public JobStreamDetailsViewModel JobStreamDetailsViewModel(AutomationJobStream jobStream)
    {
        return new JobStreamDetailsViewModel(jobStream, FileService, MessageService);
    }

    /// <inheritdoc />
    public JunctionActivityDesignerViewModel JunctionActivityDesignerViewModel(IActivityViewModel parent)
    {
        return new JunctionActivityDesignerViewModel(parent, MessageService);
    }

    /// <inheritdoc />
    public LicenseInformationViewModel LicenseInformationViewModel()
    {
        // The license information view gets the file and dialog services as well as the license
        // service.
        return new LicenseInformationViewModel(DialogService, FileService, LicenseService, MessageService);
    }

    /// <inheritdoc />
    public ActivityLinkConditionViewModel ActivityLinkConditionViewModel(IActivityLinkViewModel parent)
    {
        // The second group of a link's panel, after ActivityLinkDesignerViewModel, in
        // CreateTaskViewModel(IActivityLinkViewModel).
        return new ActivityLinkConditionViewModel(parent, DialogService, FileService, MessageService);
    }

    /// <inheritdoc />
    public ActivityLinkDesignerViewModel ActivityLinkDesignerViewModel(IActivityLinkViewModel parent)
    {
        return new ActivityLinkDesignerViewModel(parent, MessageService);
    }

    /// <inheritdoc />
    public MergeConflictsViewModel MergeConflictsViewModel()
    {
        return new MergeConflictsViewModel(LicenseService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public MergeConflictViewModel MergeConflictViewModel(FileStatusEntry statusEntry)
    {
        // Rejected before statusEntry.Path is read.
        Ensure.That(statusEntry, nameof(statusEntry)).IsNotNull();
        // Looks up the conflict by the entry's path. If TeamService finds none, a
        // VersionControlException naming that path is thrown, and no view model is built.
        var conflict = TeamService.GetConflict(statusEntry.Path) ??
                       throw new VersionControlException("Could not find conflict for '" + statusEntry.Path + "'");
        // Both the status entry and the conflict that was found are passed, along with the
        // serializer and factory.
        return new MergeConflictViewModel(statusEntry, conflict, DocumentManager, FileService, MessageService,
            TeamService, RunbookSerializer, this);
    }

    /// <inheritdoc />
    public NullDataSourceViewModel NullDataSourceViewModel()
    {
        // The same type is also returned by CreateUnassignedDataSourceViewModel and used as the
        // fallback in both CreateDataSourceViewModel overloads.
        return new NullDataSourceViewModel(MessageService);
    }

    /// <inheritdoc />
    public NullConstantValueDataSourceViewModel NullConstantValueDataSourceViewModel()
    {
        return new NullConstantValueDataSourceViewModel(MessageService);
    }

    /// <inheritdoc />
    public ParameterListViewModel ParameterListViewModel(IParameterizedActivityViewModel parent)
    {
        // A group in the smart, command and runbook activity panels. Passing this lets it create
        // ParameterViewModel entries.
        return new ParameterListViewModel(parent, MessageService, this);
    }

    /// <inheritdoc />
    public ParameterSetsViewModel ParameterSetsViewModel(ICommandActivityViewModel parent)
    {
        // Appears only in the command activity panel, as its second group.
        return new ParameterSetsViewModel(parent, MessageService, this);
    }

    /// <inheritdoc />
    public ProductInformationViewModel ProductInformationViewModel()
    {
        // Gets no message service, only dialog, discovery and license services.
        return new ProductInformationViewModel(DialogService, DiscoveryService, LicenseService);
    }

    /// <inheritdoc />
    public RecentFileListViewModel RecentFileListViewModel()
    {
        return new RecentFileListViewModel(DocumentManager, MessageService);
    }

    /// <inheritdoc />
    public RenameGitBranchViewModel RenameGitBranchViewModel(GitBranch branch)
    {
        // Renaming needs only the branch and the branch sub-service.
        return new RenameGitBranchViewModel(branch, MessageService, TeamService.Branches);
    }

    /// <inheritdoc />
    public ResolveSmartConnectionViewModel ResolveSmartConnectionViewModel(ISmartActivityViewModel activity)
    {
        // Gets the activity and the smart connection collection, so the view model can work
        // against the stored connections.
        return new ResolveSmartConnectionViewModel(activity, DiscoveryService.Connections, DialogService, MessageService);
    }

    /// <inheritdoc />
    public AutomationRunbookCollectionViewModel AutomationRunbookCollectionViewModel(SubscriptionViewModel parent, AutomationAccount account)
    {
        var runbookService = GetService<IAutomationRunbookService>();
        // Gets the parent subscription and account together with the runbook service, and gets the
        // factory so it can create per-runbook view models.
        return new AutomationRunbookCollectionViewModel(parent, account, runbookService, AzureService, DocumentManager, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public RunbookJobStreamsViewModel RunbookJobStreamsViewModel(IObservableCache<AutomationJobStream, string> jobStreams)
    {
        // The DynamicData cache keyed by string is passed through unchanged, and the factory lets
        // the view model build JobStreamViewModel items.
        return new RunbookJobStreamsViewModel(jobStreams, this);
    }

    /// <inheritdoc />
    public JobStreamViewModel JobStreamViewModel(AutomationJobStream jobStream)
    {
        return new JobStreamViewModel(jobStream, DialogService);
    }

    /// <inheritdoc />
    public AutomationJobViewModel AutomationJobViewModel(AutomationRunbook runbook, AutomationRunbookJob job)
    {
        // A job client is created for each call from the runbook's account and the given job, and
        // it is wrapped in a new RunbookJobService. Unlike the asset services, this service is not
        // taken from the locator.
        var automationJobClient = AzureService.CreateJobClient(runbook.Account, job);
        var jobService = new RunbookJobService(job, automationJobClient);
        return new AutomationJobViewModel(runbook, job, jobService, MessageService, this);
    }

    /// <inheritdoc />
    public RunbookTagsViewModel RunbookTagsViewModel(AutomationRunbook runbook)
    {
        var runbookService = GetService<IAutomationRunbookService>();
        return new RunbookTagsViewModel(runbook, runbookService, MessageService);
    }

    /// <inheritdoc />
    public TestJobParametersViewModel TestJobParametersViewModel(AutomationRunbookDraft runbookDraft, IReadOnlyDictionary<string, string> values = null)
    {
        // The values dictionary defaults to null and is passed through unchanged.
        return new TestJobParametersViewModel(runbookDraft, MessageService, values);
    }

    /// <inheritdoc />
    public AutomationTestJobViewModel AutomationTestJobViewModel(AutomationRunbook runbook)
    {
        // Rejected before the database is opened.
        EnsureArg.IsNotNull(runbook, nameof(runbook));
        // Opens a short-lived automation database context. The using declaration disposes it when
        // the method returns, after the draft has been read and the view model built.
        using var dbContext = AutomationDbContextFactory.CreateDbContext();
        // Takes the first draft whose RunbookId equals the runbook's Id. With no match,
        // FirstOrDefault returns null.
        var runbookDraft = dbContext.RunbookDrafts.FirstOrDefault(rd => rd.RunbookId == runbook.Id);
        if (runbookDraft == null)
        {
            // A runbook without a stored draft cannot be test-run here. The exception names the
            // runbook, and no job client is created.
            throw new InvalidOperationException("Could not find draft for runbook " + runbook.Name);
        }
        var automationJobClient = AzureService.CreateTestJobClient(runbook);
        // The test job service gets the context factory itself, so it can open its own contexts
        // later. Reading AutomationDbContextFactory here does a second locator lookup.
        var jobService = new AutomationTestJobService(runbookDraft, AutomationDbContextFactory, automationJobClient);
        return new AutomationTestJobViewModel(runbookDraft, jobService, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public AutomationScheduleCollectionViewModel AutomationScheduleCollectionViewModel(AutomationAccount account)
    {
        var scheduleService = GetService<IAutomationScheduleService>();
        // The schedule collection gets the factory so it can build AutomationScheduleViewModel
        // entries for the account.
        return new AutomationScheduleCollectionViewModel(account, scheduleService, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public SetUpstreamBranchViewModel SetUpstreamBranchViewModel(GitBranch branch)
    {
        // Needs both the branch and the remote sub-services, since an upstream is chosen from the
        // remotes.
        return new SetUpstreamBranchViewModel(branch, MessageService, TeamService.Branches, TeamService.Remotes);
    }

    /// <inheritdoc />
    public SmartConnectionsViewModel SmartConnectionsViewModel()
    {
        return new SmartConnectionsViewModel(DiscoveryService.Connections, DialogService, MessageService, TenantService);
    }

    /// <inheritdoc />
    public SmartFilterListViewModel SmartFilterListViewModel(ISmartActivityViewModel parent)
    {
        return new SmartFilterListViewModel(parent, MessageService, this);
    }

    /// <inheritdoc />
    public SmartModuleLicenseViewModel SmartModuleLicenseViewModel(SmartModuleLicense license)
    {
        // A smart module license is given the Azure and tenant services as well as the license
        // model.
        return new SmartModuleLicenseViewModel(license, AzureService, MessageService, TenantService);
    }

    /// <inheritdoc />
    public StartRunbookJobViewModel StartRunbookJobViewModel(AutomationRunbook runbook)
    {
        var runbookService = GetService<IAutomationRunbookService>();
        return new StartRunbookJobViewModel(runbook, runbookService, MessageService);
    }

    /// <inheritdoc />
    public StatusBarViewModel StatusBarViewModel()
    {
        // The status bar gets six services, the widest set among the parameterless views here, so
        // it can show Azure, document, license, team and tenant state together.
        return new StatusBarViewModel(AzureService, DocumentManager, LicenseService, MessageService, TeamService, TenantService);
    }

    /// <inheritdoc />
    public SubscriptionViewModel SubscriptionViewModel(CloudViewModel parent, Subscription subscription)
    {
        // A new SubscriptionService is built on each call from the context factory, the license
        // service and this instance's AzureResourceRegistry field. The service is not taken from
        // the locator.
        var subscriptionService = new SubscriptionService(AutomationDbContextFactory, AzureResourceRegistry, LicenseService);
        return new SubscriptionViewModel(parent, subscription, AzureService, subscriptionService, MessageService, this);
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(IRunbookElementViewModel parent)
    {
        // Routes by the element's runtime type to the activity or link overload. Any other element
        // yields null, not an exception.
        return parent switch
        {
            IActivityViewModel x => CreateTaskViewModel(x),
            IActivityLinkViewModel y => CreateTaskViewModel(y),
            _ => null,
        };
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(IActivityViewModel parent)
    {
        // The first matching case wins. An object implementing both ICodeActivityViewModel and
        // ICommandActivityViewModel gets the code panel. Activity types that match none of these
        // get DefaultDesignerViewModel.
        return parent switch
        {
            ICodeActivityViewModel x => CreateTaskViewModel(x),
            ICommandActivityViewModel y => CreateTaskViewModel(y),
            RunbookActivityViewModel x => CreateTaskViewModel(x),
            SmartActivityViewModel x => CreateTaskViewModel(x),
            JunctionActivityViewModel x => CreateTaskViewModel(x),
            _ => DefaultDesignerViewModel(),
        };
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(ICodeActivityViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        // Groups appear in the order they are added: properties, code, retry behaviour.
        // SelectedGroupIndex is set after all three, so the parent's saved index points into this
        // final list.
        var groupCollection = CreateGroupDesignerViewModel("Activity Properties", parent);
        groupCollection.Add(new CodeActivityPropertiesViewModel(parent, MessageService));
        groupCollection.Add(CodeActivityCodeViewModel(parent));
        groupCollection.Add(RetryBehaviorViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(ISmartActivityViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Activity Properties", parent);
        // The Discovery group exists only when ConnectionType is set, so group positions shift.
        // With a connection type, ParameterList is at index 2; without one, it is at index 1. A
        // saved SelectedGroupIndex therefore refers to different groups depending on
        // ConnectionType.
        groupCollection.Add(ActivityPropertiesViewModel(parent));
        if (parent.ConnectionType != null)
        {
            groupCollection.Add(DiscoveryViewModel(parent));
        }

        groupCollection.Add(ParameterListViewModel(parent));
        groupCollection.Add(SmartFilterListViewModel(parent));
        groupCollection.Add(CustomParametersViewModel(parent));
        groupCollection.Add(RetryBehaviorViewModel(parent));
        // Applied after the last Add, so the index refers to the final list of five or six groups.
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(ICommandActivityViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Activity Properties", parent);
        // Five groups in this order: properties, parameter sets, parameters, custom parameters,
        // retry behaviour. ParameterSets is only in this panel.
        groupCollection.Add(ActivityPropertiesViewModel(parent));
        groupCollection.Add(ParameterSetsViewModel(parent));
        groupCollection.Add(ParameterListViewModel(parent));
        groupCollection.Add(CustomParametersViewModel(parent));
        groupCollection.Add(RetryBehaviorViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(JunctionActivityViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Activity Properties", parent);
        // A junction gets a single group, so any SelectedGroupIndex other than 0 has no group to
        // point at.
        groupCollection.Add(JunctionActivityDesignerViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(RunbookActivityViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Activity Properties", parent);
        // A runbook invocation gets properties, parameters and retry behaviour, with no custom
        // parameters or parameter sets.
        groupCollection.Add(ActivityPropertiesViewModel(parent));
        groupCollection.Add(ParameterListViewModel(parent));
        groupCollection.Add(RetryBehaviorViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(IActivityLinkViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        // Links use the caption "Link Properties" and two groups: the link designer, then the
        // condition.
        var groupCollection = CreateGroupDesignerViewModel("Link Properties", parent);
        groupCollection.Add(ActivityLinkDesignerViewModel(parent));
        groupCollection.Add(ActivityLinkConditionViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(IGraphicalRunbookViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Runbook Properties", parent);
        // A graphical runbook's panel has designer, input/output and logging groups. The scripted
        // runbook overload below leaves out input/output, so logging moves from index 2 to index
        // 1.
        groupCollection.Add(RunbookDesignerViewModel(parent));
        groupCollection.Add(RunbookInputOutputViewModel(parent));
        groupCollection.Add(RunbookLoggingViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(IScriptedRunbookViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Runbook Properties", parent);
        groupCollection.Add(RunbookDesignerViewModel(parent));
        groupCollection.Add(RunbookLoggingViewModel(parent));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public IRunbookStudioScreen CreateTaskViewModel(AutomationRunbookViewModel parent)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        var groupCollection = CreateGroupDesignerViewModel("Runbook", parent);
        // Each group is built from parent.Runbook, the automation runbook model, not from the view
        // model. Order: details, job schedules, webhooks.
        groupCollection.Add(AutomationRunbookDetailsViewModel(parent.Runbook));
        groupCollection.Add(JobScheduleListViewModel(parent.Runbook));
        groupCollection.Add(AutomationWebhookCollectionViewModel(parent.Runbook));
        groupCollection.SelectedGroupIndex = parent.SelectedGroupIndex;
        return groupCollection;
    }

    /// <inheritdoc />
    public ImportTenantsViewModel ImportTenantsViewModel()
    {
        return new ImportTenantsViewModel(DialogService, MessageService, TenantService);
    }

    /// <inheritdoc />
    public VersionControlMenuViewModel VersionControlMenuViewModel()
    {
        return new VersionControlMenuViewModel(DialogService, TeamService, this);
    }

    /// <inheritdoc />
    public TenantsViewModel TenantsViewModel()
    {
         // The tenants list gets the Azure service together with dialog, message and tenant
         // services.
         return new TenantsViewModel(AzureService, DialogService, MessageService, TenantService);
    }

    /// <inheritdoc />
    public ToolboxViewModel ToolboxViewModel()
    {
        // The toolbox gets the factory so it can create activity entries, and the discovery and
        // document services to find and place them.
        return new ToolboxViewModel(DocumentManager, DiscoveryService, MessageService, this);
    }

    /// <inheritdoc />
    public IDataSourceViewModel CreateUnassignedDataSourceViewModel()
    {
        // Builds the same type as NullDataSourceViewModel, returned through the
        // IDataSourceViewModel interface.
        return new NullDataSourceViewModel(MessageService);
    }

    /// <inheritdoc />
    public UpdateSmartConnectionViewModel UpdateSmartConnectionViewModel(SmartConnection connection)
    {
        // Gets the connection being edited and the shared connection collection, plus the factory
        // for field view models.
        return new UpdateSmartConnectionViewModel(connection, DiscoveryService.Connections, MessageService, this);
    }

    /// <inheritdoc />
    public UserOptionsViewModel UserOptionsViewModel()
    {
        return new UserOptionsViewModel(UserOptions, MessageService);
    }

    /// <inheritdoc />
    public ValidationErrorsViewModel ValidationErrorsViewModel(string runbookName, ValidationResult validationResult)
    {
        // The runbook name and the FluentValidation result are passed through unchanged.
        return new ValidationErrorsViewModel(runbookName, validationResult, MessageService);
    }

    /// <inheritdoc />
    public AutomationVariableCollectionViewModel AutomationVariableCollectionViewModel(AutomationAccount account)
    {
        var variableService = GetService<IAutomationVariableService>();
        // The variable collection gets no factory reference; unlike the certificate and connection
        // collections, it is given only services.
        return new AutomationVariableCollectionViewModel(account, variableService, AzureService, DocumentManager, DialogService, MessageService);
    }

    /// <inheritdoc />
    public AutomationWebhookCollectionViewModel AutomationWebhookCollectionViewModel(AutomationRunbook runbook)
    {
        var webhookService = GetService<IAutomationWebhookService>();
        // The webhook collection is the third group of the runbook panel, built from the runbook
        // only.
        return new AutomationWebhookCollectionViewModel(runbook, webhookService, AzureService, DialogService, MessageService);
    }

    /// <inheritdoc />
    public WorkingDirectoryViewModel WorkingDirectoryViewModel()
    {
        // The working directory view gets the factory so it can create FileSystemInfoViewModel
        // nodes.
        return new WorkingDirectoryViewModel(DialogService, FileService, MessageService, TeamService, this);
    }

    /// <inheritdoc />
    public IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(Activity activity, string path)
    {
        // Routes to the private overloads near the end of the class. An activity of any other type
        // gets a user-defined output path view model with the same path.
        return activity switch
        {
            CommandActivity x => CreateActivityOutputDataSourcePathViewModel(x, path),
            InvokeRunbookActivity x => CreateActivityOutputDataSourcePathViewModel(x, path),
            SmartActivity x => CreateActivityOutputDataSourcePathViewModel(x, path),
            _ => new UserDefinedOutputPathViewModel(path),
        };
    }

    /// <inheritdoc />
    public IActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook, Activity activity)
    {
        // Both arguments are checked before the switch, so a null activity fails here rather than
        // in the default branch's message.
        Ensure.That(runbook, nameof(runbook)).IsNotNull();
        Ensure.That(activity, nameof(activity)).IsNotNull();

        // Each known activity type is matched to its own view model. An unknown type throws
        // InvalidOperationException naming the activity, so every activity in a graphical runbook
        // must be one of these five types.
        return activity switch
        {
            CommandActivity x => CommandActivityViewModel(runbook, x),
            InvokeRunbookActivity x => RunbookActivityViewModel(runbook, x),
            SmartActivity x => SmartActivityViewModel(runbook, x),
            JunctionActivity x => JunctionActivityViewModel(runbook, x),
            WorkflowScriptActivity x => CodeActivityViewModel(runbook, x),
            _ => throw new InvalidOperationException($"Failed to create view model for activity {activity.Name}."),
        };
    }

    /// <inheritdoc />
    public AddOrUpdateRunbookParameterViewModel AddOrUpdateRunbookParameterViewModel(
        IGraphicalRunbookViewModel runbook, RunbookParameter runbookParameter = null)
    {
        // The runbook parameter defaults to null and is passed through unchanged.
        return new AddOrUpdateRunbookParameterViewModel(runbook, MessageService, runbookParameter);
    }

    /// <inheritdoc />
    public IDialogViewModel<SmartConnection> CreateAddSmartConnectionViewModel(SmartConnectionType connectionType)
    {
        // This overload passes the chosen connection type first and returns the view model as
        // IDialogViewModel<SmartConnection>.
        return new AddSmartConnectionViewModel(connectionType, DiscoveryService.Connections, MessageService, TenantService, this);
    }

    /// <inheritdoc />
    public ComparisonConditionOperandViewModel ComparisonConditionOperandViewModel(
        IDataSource dataSource,
        IDataSourceViewModelFactory viewModelFactory)
    {
        // DataType is derived from the data source's TypeName after construction, through the
        // object initializer, so dataSource must not be null.
        return new ComparisonConditionOperandViewModel(dataSource, viewModelFactory)
        {
            DataType = dataSource.TypeName.GetUnderlyingTypeFromName()
        };
    }

    /// <inheritdoc />
    public IConditionViewModel CreateConditionViewModel(IGraphicalCondition condition, IGraphicalConditionViewModelFactory viewModelFactory)
    {
        // A new validator is created for each call and shared by the view model built here.
        var validator = new GraphicalConditionValidator();
        switch (condition)
        {
            case GraphicalConditionGroup conditionGroup:
                return new ConditionGroupViewModel(conditionGroup, validator, viewModelFactory);
            case GraphicalComparisonCondition comparisonCondition:
                // A single comparison is wrapped in a new group that holds only that comparison,
                // so callers always get a ConditionGroupViewModel, whichever kind of condition
                // they passed. Any other condition type throws ArgumentException.
                var wrapperGroup = new GraphicalConditionGroup { Conditions = { comparisonCondition } };
                return new ConditionGroupViewModel(wrapperGroup, validator, viewModelFactory);
            default:
                throw new ArgumentException($"The {nameof(condition)} is not a valid graphical condition object.");
        }
    }

    /// <inheritdoc />
    public SmartConnectionFieldViewModelBase SmartConnectionFieldDefinition(
        SmartConnectionFieldDefinition connectionField, string value)
    {
        // Null definitions are rejected before IsEncrypted is read.
        ArgumentNullException.ThrowIfNull(connectionField);

        // Encrypted fields get the secure view model, which is built without the dialog service.
        // Plain fields get a view model that also receives DialogService.
        if (connectionField.IsEncrypted)
        {
            return new SecureSmartConnectionFieldViewModel(connectionField, value);
        }
        else
        {
            return new SmartConnectionFieldViewModel(connectionField, value, DialogService);
        }
    }

    /// <inheritdoc />
    public ConnectionFieldViewModelBase ConnectionFieldViewModel(
        AutomationConnectionFieldDefinition connectionField, string value)
    {
        Ensure.That(connectionField, nameof(connectionField)).IsNotNull();

        // The same choice as for smart connection fields, but neither Automation connection field
        // view model gets any service.
        if (connectionField.IsEncrypted)
        {
            return new SecureConnectionFieldViewModel(connectionField, value);
        }
        else
        {
            return new ConnectionFieldViewModel(connectionField, value);
        }
    }

    /// <inheritdoc />
    public IDataSourceViewModel CreateDataSourceViewModel(Activity parent, Parameter parameter, IDataSource dataSource)
    {
        // Parent and parameter are required. A null dataSource is allowed: it matches none of the
        // type cases and ends in the default branch, giving a NullDataSourceViewModel.
        Ensure.That(parent, nameof(parent)).IsNotNull();
        Ensure.That(parameter, nameof(parameter)).IsNotNull();

        switch (dataSource)
        {
            case ActivityOutputDataSource activityOutput:
                // parent.FindAncestors() supplies the activities whose output this data source may
                // refer to.
                return ActivityOutputDataSourceViewModel(activityOutput, parent, parent.FindAncestors());
            case CertificateAssetDataSource certificateAsset:
                return CertificateAssetDataSourceViewModel(certificateAsset);
            case CredentialAssetDataSource credentialAsset:
                return AutomationCredentialDataSourceViewModel(credentialAsset);
            case ConnectionAssetDataSource connectionAsset:
                return AutomationConnectionDataSourceViewModel(connectionAsset, parent);
            case VariableAssetDataSource variableAsset:
                return AutomationVariableDataSourceViewModel(variableAsset);
            case ConstantValueDataSource constantValue:
                // Mutates the given data source before wrapping it. TypeName is always overwritten
                // from the parameter. Value is filled only when it is null: with DefaultValue
                // "10", a null Value becomes "10", while a Value of "5" stays "5".
                constantValue.TypeName = parameter.TypeName;
                constantValue.Value ??= parameter.DefaultValue;
                // The parameter's Values strings become the choices, through the string overload
                // of ConstantValueDataSourceViewModel.
                return ConstantValueDataSourceViewModel(constantValue, parameter.Values);
            case PowerShellExpressionDataSource expression:
                return PowerShellExpressionDataSourceViewModel(expression, parent);
            case RunbookParameterDataSource runbookParameter:
                // The data source is bound to the runbook the parent activity belongs to.
                return RunbookParameterDataSourceViewModel(runbookParameter, parent.Runbook);
            case EmptyStringConstantValueDataSource:
                return new EmptyStringConstantValueDataSourceViewModel(MessageService);
            case NullConstantValueDataSource:
                return new NullConstantValueDataSourceViewModel(MessageService);
            default:
                return new NullDataSourceViewModel(MessageService);
        }
    }

    /// <inheritdoc />
    public IDataSourceViewModel CreateDataSourceViewModel(Activity parent, SmartFilter filter, IDataSource dataSource)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();

        // A missing filter or data source yields the null view model at once, so the later cases
        // can read filter safely.
        if (filter == null || dataSource == null)
        {
            return new NullDataSourceViewModel(MessageService);
        }

        switch (dataSource)
        {
            case ActivityOutputDataSource activityOutput:
                return ActivityOutputDataSourceViewModel(activityOutput, parent, parent.FindAncestors());
            case CertificateAssetDataSource certificateAsset:
                return CertificateAssetDataSourceViewModel(certificateAsset);
            case CredentialAssetDataSource credentialAsset:
                return AutomationCredentialDataSourceViewModel(credentialAsset);
            case ConnectionAssetDataSource connectionAsset:
                return AutomationConnectionDataSourceViewModel(connectionAsset, parent);
            case VariableAssetDataSource variableAsset:
                return AutomationVariableDataSourceViewModel(variableAsset);
            case ConstantValueDataSource constantValue:
                // Takes TypeName and option values from the filter. Unlike the parameter overload,
                // no default value is filled into Value.
                constantValue.TypeName = filter.TypeName;
                return ConstantValueDataSourceViewModel(constantValue, filter.Values);
            case PowerShellExpressionDataSource expression:
                return PowerShellExpressionDataSourceViewModel(expression, parent);
            case RunbookParameterDataSource runbookParameter:
                return RunbookParameterDataSourceViewModel(runbookParameter, parent.Runbook);
            case EmptyStringConstantValueDataSource:
                return new EmptyStringConstantValueDataSourceViewModel(MessageService);
            case NullConstantValueDataSource:
                return new NullConstantValueDataSourceViewModel(MessageService);
            default:
                return new NullDataSourceViewModel(MessageService);
        }
    }

    /// <inheritdoc />
    public CertificateAssetDataSourceViewModel CertificateAssetDataSourceViewModel(
        CertificateAssetDataSource dataSource)
    {
        var certificateService = GetService<IAutomationCertificateService>();
        // Asset data source view models get the Azure service alongside the matching asset
        // service.
        return new CertificateAssetDataSourceViewModel(dataSource, AzureService, certificateService, MessageService);
    }

    /// <inheritdoc />
    public AutomationConnectionDataSourceViewModel AutomationConnectionDataSourceViewModel(
        ConnectionAssetDataSource dataSource,
        Activity activity)
    {
        // Only a smart activity supplies a module name, read from its ActivityType. Every other
        // activity passes string.Empty.
        var moduleName = activity is SmartActivity smartActivity ? smartActivity.ActivityType.ModuleName : string.Empty;
        var connectionService = GetService<IAutomationConnectionService>();
        return new AutomationConnectionDataSourceViewModel(dataSource, moduleName, AzureService, connectionService, MessageService);
    }

    /// <inheritdoc />
    public AutomationCredentialDataSourceViewModel AutomationCredentialDataSourceViewModel(
        CredentialAssetDataSource dataSource)
    {
        var credentialService = GetService<IAutomationCredentialService>();
        return new AutomationCredentialDataSourceViewModel(dataSource, AzureService, credentialService, MessageService);
    }

    /// <inheritdoc />
    public AutomationVariableDataSourceViewModel AutomationVariableDataSourceViewModel(
        VariableAssetDataSource dataSource)
    {
        var variableService = GetService<IAutomationVariableService>();
        return new AutomationVariableDataSourceViewModel(dataSource, AzureService, variableService, MessageService);
    }

    /// <inheritdoc />
    public ActivityOutputDataSourceViewModel ActivityOutputDataSourceViewModel(ActivityOutputDataSource dataSource, Activity activity, IEnumerable<Activity> ancestors)
    {
        // The ancestors sequence is passed through as given, and the factory lets the view model
        // build output path view models.
        return new ActivityOutputDataSourceViewModel(dataSource, activity, ancestors, MessageService, this);
    }

    /// <inheritdoc />
    public ConstantValueDataSourceViewModel ConstantValueDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<string> options)
    {
        // Each option string is wrapped in a SmartOption through a lazy Select. Select throws
        // ArgumentNullException on a null sequence, so options must not be null.
        return new ConstantValueDataSourceViewModel(dataSource, options.Select(x => new SmartOption(x)), MessageService);
    }

    /// <inheritdoc />
    public ConstantValueDataSourceViewModel ConstantValueDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<SmartOption> options)
    {
        return new ConstantValueDataSourceViewModel(dataSource, options, MessageService);
    }

    /// <inheritdoc />
    public RunbookParameterDataSourceViewModel RunbookParameterDataSourceViewModel(RunbookParameterDataSource dataSource, IGraphicalRunbook runbook)
    {
        return new RunbookParameterDataSourceViewModel(dataSource, runbook, MessageService);
    }

    /// <inheritdoc />
    public PowerShellExpressionDataSourceViewModel PowerShellExpressionDataSourceViewModel(PowerShellExpressionDataSource dataSource, RunbookElement runbookElement)
    {
        return new PowerShellExpressionDataSourceViewModel(dataSource, runbookElement, FileService, MessageService);
    }

    /// <inheritdoc />
    public ExitConditionBuilderViewModel ExitConditionBuilderViewModel(IActivityViewModel activity, IGraphicalCondition condition)
    {
        // The exit condition builder receives the activity, the condition and the factory, through
        // which it can reach CreateConditionViewModel.
        return new ExitConditionBuilderViewModel(activity, condition, MessageService, this);
    }

    /// <inheritdoc />
    public InvocationActivityOutputViewModel InvocationActivityOutputViewModel(InvocationActivityType activityType, string outputPath)
    {
        // Built for activity types with known outputs, which
        // CreateActivityOutputDataSourcePathViewModel decides on.
        return new InvocationActivityOutputViewModel(activityType, outputPath, DialogService);
    }

    /// <inheritdoc />
    public ActivityLinkConditionEditorViewModel ActivityLinkConditionEditorViewModel(IActivityLinkViewModel parent, IGraphicalCondition condition)
    {
        return new ActivityLinkConditionEditorViewModel(parent, condition, MessageService, this);
    }

    /// <inheritdoc />
    public ActivityLinkViewModel ActivityLinkViewModel(IGraphicalRunbookViewModel runbook, ActivityLink link)
    {
        // Also used by CreateRunbookElementViewModel for ActivityLink elements.
        return new ActivityLinkViewModel(runbook, link, MessageService, this);
    }

    /// <inheritdoc />
    public OutputTypeBrowserViewModel OutputTypeBrowserViewModel(InvocationActivityType activityType)
    {
        return new OutputTypeBrowserViewModel(activityType, DiscoveryService, MessageService);
    }

    /// <inheritdoc />
    public ParameterSetViewModel ParameterSetViewModel(string commandName, ParameterSet parameterSet)
    {
        // Gets no services at all, only the command name and the parameter set.
        return new ParameterSetViewModel(commandName, parameterSet);
    }

    /// <inheritdoc />
    public ParameterViewModel ParameterViewModel(IParameterizedActivityViewModel parent, Parameter parameter)
    {
        return new ParameterViewModel(parent, parameter, this);
    }

    /// <inheritdoc />
    public PowerShellCommandViewModel PowerShellCommandViewModel(PowerShellModule moduleInfo, string commandName)
    {
        // Gets document, discovery and message services, so a command can be looked up and placed
        // into an open document.
        return new PowerShellCommandViewModel(moduleInfo, commandName, DocumentManager, DiscoveryService, MessageService);
    }

    /// <inheritdoc />
    public PowerShellModuleViewModel PowerShellModuleViewModel(PowerShellModule moduleInfo)
    {
        // The module view gets the factory, so it can build PowerShellCommandViewModel entries for
        // its commands.
        return new PowerShellModuleViewModel(moduleInfo, MessageService, this);
    }

    /// <inheritdoc />
    public RetryDataDataSourceViewModel RetryDataDataSourceViewModel(RetryDataDataSource dataSource)
    {
        return new RetryDataDataSourceViewModel(dataSource, MessageService);
    }

    /// <inheritdoc />
    public IRunbookElementViewModel CreateRunbookElementViewModel(
        IGraphicalRunbookViewModel runbook, RunbookElement runbookElement)
    {
        // Activities go through CreateActivityViewModel, with its own unknown-type exception.
        // Links get ActivityLinkViewModel. Anything else throws ArgumentException.
        return runbookElement switch
        {
            Activity x => CreateActivityViewModel(runbook, x),
            ActivityLink y => ActivityLinkViewModel(runbook, y),
            _ => throw new ArgumentException("The argument runbookElement is not a recognized runbook element type."),
        };
    }

    /// <inheritdoc />
    public IRunbookOutputTypeViewModel CreateRunbookOutputTypeViewModel(
        IGraphicalRunbookViewModel runbook, RunbookOutput output)
    {
        return new RunbookOutputTypeViewModel(runbook, output, MessageService);
    }

    /// <inheritdoc />
    public IRunbookParameterViewModel CreateRunbookParameterViewModel(
        IGraphicalRunbookViewModel runbook, RunbookParameter parameter)
    {
        // Runbook parameter view models get the dialog service but no message service.
        return new RunbookParameterViewModel(runbook, parameter, DialogService);
    }

    /// <inheritdoc />
    public IRunbookViewModel CreateRunbookViewModel(IRunbook runbook)
    {
        Ensure.That(runbook, nameof(runbook)).IsNotNull();

        // Graphical runbooks are tested first. A runbook that is neither graphical nor scripted
        // throws InvalidRunbookException.
        return runbook switch
        {
            IGraphicalRunbook x => GraphicalRunbookViewModel(x),
            IScriptedRunbook x => ScriptedRunbookViewModel(x),
            _ => throw new InvalidRunbookException("Failed to create runbook view model. Reason: unknown runbook type"),
        };
    }

    /// <inheritdoc />
    public IRunbookViewModel CreateRunbookViewModel(AutomationRunbookType runbookType, string name)
    {
        switch (runbookType)
        {
            case AutomationRunbookType.GraphPowerShell:
            case AutomationRunbookType.GraphPowerShellWorkflow:
                // The (string) cast selects the GraphicalRunbook constructor that takes a string
                // when null is passed. Name and runbook type are then set through the initializer.
                var graphicalRunbook = new GraphicalRunbook((string) null)
                {
                    Name = name,
                    RunbookType = runbookType,
                };
                return GraphicalRunbookViewModel(graphicalRunbook);
            case AutomationRunbookType.Script:
            case AutomationRunbookType.Python3:
            case AutomationRunbookType.PowerShellWorkflow:
            case AutomationRunbookType.PowerShell:
            case AutomationRunbookType.Python2:
                // The five script-based types all share this branch and give an empty scripted
                // runbook with the given name and type.
                var scriptedRunbook = new ScriptedRunbook(null)
                {
                    Name = name,
                    RunbookType = runbookType,
                };
                return ScriptedRunbookViewModel(scriptedRunbook);
            case AutomationRunbookType.Graph:
                // The doubled braces in the interpolated string are literal braces. The script
                // becomes three lines: "workflow <Runbook Name>", "{", "}", joined by
                // Environment.NewLine. The placeholder text is not replaced with the name
                // argument. Any type not listed throws ArgumentException.
                var source =
                    $@"workflow <Runbook Name>{Environment.NewLine}{{{Environment.NewLine}}}";
                var exampleGraph = new ScriptedRunbook(null)
                {
                    Name = name,
                    RunbookType = runbookType,
                    Script = source,
                };
                return ScriptedRunbookViewModel(exampleGraph);
                default:
                    throw new ArgumentException($"The argument '{runbookType}' is not a valid runbook type.");
        }
    }

    /// <inheritdoc />
    public ISmartFilterViewModel CreateSmartFilterViewModel(ISmartActivityViewModel parent, FilterValue filterValue)
    {
        // A smart filter view model gets the filter value, its parent and the factory.
        return new SmartFilterViewModel(filterValue, parent, this);
    }

    /// <inheritdoc />
    public ISmartPropertyViewModel CreateSmartPropertyViewModel(ISmartActivityViewModel parent, Parameter parameter)
    {
        Ensure.That(parent, nameof(parent)).IsNotNull();
        Ensure.That(parameter, nameof(parameter)).IsNotNull();

        // Parameters with any BrowserType other than None get the browser variant, which needs
        // DialogService. Plain parameters get a view model with no services.
        if (parameter.BrowserType != BrowserType.None)
        {
            return new BrowserSmartPropertyViewModel(parent, parameter, DialogService);
        }
        else
        {
            return new SmartPropertyViewModel(parent, parameter);
        }
    }

    /// <inheritdoc />
    public AddOrUpdateAutomationVariableViewModel AddOrUpdateAutomationVariableViewModel(AutomationVariable variable)
    {
        var variableService = GetService<IAutomationVariableService>();
        // The edit form for an existing variable receives only that variable and the services, not
        // the account.
        return new AddOrUpdateAutomationVariableViewModel(variable, variableService, MessageService);
    }

    /// <inheritdoc />
    public AddOrUpdateAutomationVariableViewModel AddOrUpdateAutomationVariableViewModel(AutomationAccount account = null)
    {
        // The same rule as AddAutomationScheduleViewModel. A passed account wins; otherwise the
        // active account is used; with neither, InvalidOperationException is thrown before the
        // variable service is resolved.
        account ??= AzureService.ActiveAutomationAccount ??
                    throw new InvalidOperationException("No active automation account available.");

        var variableService = GetService<IAutomationVariableService>();
        return new AddOrUpdateAutomationVariableViewModel(account, variableService, MessageService);
    }

    /// <inheritdoc />
    public AddOrUpdateAutomationCredentialViewModel AddOrUpdateAutomationCredentialViewModel(AutomationCredential credential)
    {
        var credentialService = GetService<IAutomationCredentialService>();
        // The account comes from credential.Account, and the credential itself is passed as the
        // last argument.
        return new AddOrUpdateAutomationCredentialViewModel(credential.Account, credentialService, MessageService, credential);
    }

    /// <inheritdoc />
    public AddOrUpdateAutomationCredentialViewModel AddOrUpdateAutomationCredentialViewModel(AutomationAccount account = null)
    {
        // Falls back to the active automation account, and throws when the caller passes none and
        // none is active.
        account ??= AzureService.ActiveAutomationAccount ??
                    throw new InvalidOperationException("No active automation account available.");

        var credentialService = GetService<IAutomationCredentialService>();
        return new AddOrUpdateAutomationCredentialViewModel(account, credentialService, MessageService);
    }

    /// <inheritdoc />
    public AddCertificateAssetViewModel AddAutomationCertificateViewModel(AutomationAccount account = null)
    {
        // The same account fallback. Adding a certificate also gets the dialog service.
        account ??= AzureService.ActiveAutomationAccount ??
                    throw new InvalidOperationException("No active automation account available.");

        var certificateService = GetService<IAutomationCertificateService>();
        return new AddCertificateAssetViewModel(account, certificateService, DialogService, MessageService);
    }

    /// <inheritdoc />
    public UpdateCertificateAssetViewModel UpdateAutomationCertificateViewModel(AutomationCertificate certificate)
    {
        var certificateService = GetService<IAutomationCertificateService>();
        // Updating a certificate gets the file service instead of the dialog service that the add
        // form receives.
        return new UpdateCertificateAssetViewModel(certificate, certificateService, FileService, MessageService);
    }

    /// <inheritdoc />
    public AddOrUpdateAutomationConnectionViewModel AddOrUpdateAutomationConnectionViewModel(AutomationAccount account = null)
    {
        // The same account fallback as the other add forms.
        account ??= AzureService.ActiveAutomationAccount ??
                    throw new InvalidOperationException("No active automation account available.");

        var connectionService = GetService<IAutomationConnectionService>();
        return new AddOrUpdateAutomationConnectionViewModel(account, connectionService, MessageService);
    }

    /// <inheritdoc />
    public AddOrUpdateAutomationConnectionViewModel AddOrUpdateAutomationConnectionViewMode(AutomationConnection connection)
    {
        var connectionService = GetService<IAutomationConnectionService>();
        // The account is taken from connection.Account, and the connection is passed as the last
        // argument.
        return new AddOrUpdateAutomationConnectionViewModel(connection.Account, connectionService, MessageService, connection);
    }

    /// <inheritdoc />
    public AutomationScheduleViewModel AutomationScheduleViewModel(AutomationSchedule schedule)
    {
        var scheduleService = GetService<IAutomationScheduleService>();
        // The schedule view model gets Azure, document and dialog services and the factory, so it
        // can create its own edit view models.
        return new AutomationScheduleViewModel(schedule, scheduleService, DocumentManager, AzureService, DialogService, MessageService,
            this);
    }

    /// <inheritdoc />
    public AutomationRunbookDetailsViewModel AutomationRunbookDetailsViewModel(AutomationRunbook runbook)
    {
        var runbookService = GetService<IAutomationRunbookService>();
        // The first group of the runbook panel built in
        // CreateTaskViewModel(AutomationRunbookViewModel).
        return new AutomationRunbookDetailsViewModel(runbook, runbookService, MessageService);
    }

    /// <inheritdoc />
    public GroupCollectionViewModel CreateGroupDesignerViewModel(string displayName, IHasTaskScreen parent)
    {
        // Every CreateTaskViewModel overload starts with this. The display name becomes the panel
        // caption, and the parent is kept so the group collection can refer back to it.
        return new GroupCollectionViewModel(displayName, parent, MessageService);
    }

    /// <inheritdoc />
    public GraphicalRunbookViewModel GraphicalRunbookViewModel(IGraphicalRunbook runbook)
    {
        // Rejected before any service lookup.
        Ensure.That(runbook, nameof(runbook)).IsNotNull();
        var runbookService = GetService<IAutomationRunbookService>();
        // A graphical runbook needs the widest set of services here, because it covers editing,
        // publishing, discovery and serialization. The factory lets it create activity and link
        // view models.
        return new GraphicalRunbookViewModel(runbook, UserOptions, runbookService, AzureService, DialogService,
            DiscoveryService, DocumentManager, FileService, LicenseService, MessageService, RunbookSerializer, this);
    }

    /// <inheritdoc />
    public RetryBehaviorViewModel RetryBehaviorViewModel(ILoopableActivityViewModel parent)
    {
        // The last group of every activity panel except junctions.
        return new RetryBehaviorViewModel(parent, DialogService, FileService, MessageService);
    }

    /// <inheritdoc />
    public RunbookDesignerViewModel RunbookDesignerViewModel(IRunbookViewModel parent)
    {
        return new RunbookDesignerViewModel(parent, MessageService);
    }

    /// <inheritdoc />
    public RunbookInputOutputViewModel RunbookInputOutputViewModel(IGraphicalRunbookViewModel parent)
    {
        return new RunbookInputOutputViewModel(parent, DialogService, MessageService, this);
    }

    /// <inheritdoc />
    public RunbookLoggingViewModel RunbookLoggingViewModel(IRunbookViewModel parent)
    {
        // Appears in both the graphical and the scripted runbook panels.
        return new RunbookLoggingViewModel(parent, MessageService);
    }

    /// <inheritdoc />
    public ScriptedRunbookViewModel ScriptedRunbookViewModel(IScriptedRunbook runbook)
    {
        // Rejected before the runbook service lookup.
        Ensure.That(runbook, nameof(runbook)).IsNotNull();
        var runbookService = GetService<IAutomationRunbookService>();
        // The same dependencies as the graphical runbook, except that UserOptions is not passed.
        return new ScriptedRunbookViewModel(runbook, runbookService, AzureService, DialogService, DiscoveryService,
            DocumentManager, FileService, LicenseService, MessageService, RunbookSerializer, this);
    }

    /// <inheritdoc />
    public ShellViewModel ShellViewModel()
    {
        // Resolved once into a local, so the constructor argument and the two panel widths all
        // come from the same instance.
        var userOptions = GetService<IUserOptions>();
        return new ShellViewModel(userOptions, AzureService, DialogService, FileService, LicenseService, MessageService,
            TeamService, TenantService, DocumentManager, this)
        {
            PropertiesPanelWidth = userOptions.PropertiesPanelWidth,
            ResourcesPanelWidth = userOptions.ResourcesPanelWidth
        };
    }

    private CodeActivityViewModel CodeActivityViewModel(IGraphicalRunbookViewModel runbook, WorkflowScriptActivity activity)
    {
        // Reached only through CreateActivityViewModel for WorkflowScriptActivity.
        return new CodeActivityViewModel(runbook, activity, MessageService, this);
    }

    private IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(InvokeRunbookActivity activity, string path)
    {
        var activityType = activity.ActivityType;

        // Both the ?. and the ?? treat a null OutputTypes list like an empty one. Null or zero
        // types give a user-defined path; one or more types give the typed output view model.
        return ((activityType.OutputTypes?.Count ?? 0) == 0)
            ? new UserDefinedOutputPathViewModel(path)
            : InvocationActivityOutputViewModel(activityType, path);
    }

    private IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(CommandActivity activity, string path)
    {
        var activityType = activity.ActivityType;

        // The same rule as the runbook invocation overload: with no output types, the path is
        // user-defined.
        return ((activityType.OutputTypes?.Count ?? 0) == 0)
            ? new UserDefinedOutputPathViewModel(path)
            : InvocationActivityOutputViewModel(activityType, path);
    }

    private IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(SmartActivity activity, string path)
    {
        // Outputs from the activity's design are checked first and win over the activity type. Two
        // design outputs, for example, produce a SmartActivityOutputViewModel even when the type
        // also lists outputs.
        var designOutputs = activity.Design.Outputs;

        // Smart connection output fields are statically defined by the discovery call, so their
        // names and types are currently known. If output fields are defined statically in the design
        // then build output type view model based on those.
        if (designOutputs.Count != 0)
        {
            return new SmartActivityOutputViewModel(designOutputs, path);
        }

        // Unlike the two overloads above, OutputTypes.Count is read without a null guard, so for
        // smart activities OutputTypes must be non-null when the design has no outputs.
        var activityType = activity.ActivityType;

        // For activities with statically known outputs, create an output type view model
        if (activityType.OutputTypes.Count != 0)
        {
            return InvocationActivityOutputViewModel(activityType, path);
        }

        // If neither design nor activity type define known outputs, create a user-defined set of outputs
        return new UserDefinedOutputPathViewModel(path);
    }

    private CommandActivityViewModel CommandActivityViewModel(IGraphicalRunbookViewModel runbook, CommandActivity activity)
    {
        // The only activity view model here that gets DiscoveryService without also getting
        // DialogService.
        return new CommandActivityViewModel(runbook, activity, DiscoveryService, MessageService, this);
    }

    private static T GetService<T>()
    {
        // Resolves from Splat's global Locator.Current, not from the resolver passed to the
        // constructor, which is why the static properties can use it without an instance.
        var result = Locator.Current.GetService<T>();

        // A missing registration comes back as null from the locator. It is turned into
        // RunbookStudioException with the requested type's full name, so every property and method
        // that resolves a service fails with that exception.
        if (result == null)
        {
            throw new RunbookStudioException("Could not resolve service with type " + typeof(T).FullName + ".");
        }

        return result;
    }

    private JunctionActivityViewModel JunctionActivityViewModel(IGraphicalRunbookViewModel runbook, JunctionActivity activity)
    {
        // Reached only through CreateActivityViewModel for JunctionActivity, and it gets the
        // factory for its own panel.
        return new JunctionActivityViewModel(runbook, activity, MessageService, this);
    }

    private RunbookActivityViewModel RunbookActivityViewModel(IGraphicalRunbookViewModel runbook, InvokeRunbookActivity activity)
    {
        // Built for InvokeRunbookActivity, so the runbook-activity panel in CreateTaskViewModel
        // applies to it.
        return new RunbookActivityViewModel(runbook, activity, MessageService, this);
    }

    private SmartActivityViewModel SmartActivityViewModel(IGraphicalRunbookViewModel runbook, SmartActivity activity)
    {
        // A smart activity view model gets dialog and discovery services, so it can resolve
        // connections and browse the discovered items.
        return new SmartActivityViewModel(runbook, activity, DialogService, DiscoveryService, MessageService, this);
    }
}
