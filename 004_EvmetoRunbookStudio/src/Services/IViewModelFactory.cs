/*
 * Declares creation methods for the studio's view models: screens, dialogs, tree nodes, designers
 * and data-source editors. Callers get each one through this interface rather than constructing it
 * themselves. Most methods take the model object to wrap and, where needed, the parent view model
 * the result belongs to. This forms chains such as CloudViewModel to SubscriptionViewModel to
 * AutomationAccountViewModel. Several names are overloaded by argument type, and some parameters
 * default to null so one method can serve both add and edit calls. The interface holds no state
 * and requires no call order.
 */
using System;
using System.Collections.Generic;
using DynamicData;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Every implementing class must supply each member, so adding a view model here also means
    /// adding its construction to every implementation. Construction details and any services
    /// beyond the listed arguments are left to those implementations.
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// This takes the owning link view model rather than a model object, so the result is built
        /// for an existing parent. The same parent-first shape repeats for the activity, code,
        /// smart-activity and runbook parents further down.
        /// </summary>
        ActivityLinkConditionViewModel ActivityLinkConditionViewModel(IActivityLinkViewModel parent);
        ActivityLinkDesignerViewModel ActivityLinkDesignerViewModel(IActivityLinkViewModel parent);
        ActivityLinkViewModel ActivityLinkViewModel(IGraphicalRunbookViewModel runbook, ActivityLink link);
        /// <summary>
        /// Besides the data source and its activity, the caller passes a sequence of ancestor
        /// activities. The parameter has no default, so every call supplies a sequence explicitly.
        /// </summary>
        ActivityOutputDataSourceViewModel ActivityOutputDataSourceViewModel(ActivityOutputDataSource dataSource, Activity activity, IEnumerable<Activity> ancestors);
        ActivityPropertiesViewModel ActivityPropertiesViewModel(IActivityViewModel parent);
        AddAnnotatedGitTagViewModel AddAnnotatedGitTagViewModel(string objectish);
        /// <summary>
        /// The returned type is AddCertificateAssetViewModel even though the method name says
        /// AutomationCertificate, which matters when searching for usages. Since account defaults
        /// to null, a call with no arguments compiles.
        /// </summary>
        AddCertificateAssetViewModel AddAutomationCertificateViewModel(AutomationAccount account = null);
        AddAutomationScheduleViewModel AddAutomationScheduleViewModel(AutomationAccount account = null);
        AddGitBranchFromTagViewModel AddGitBranchFromTagViewModel(GitTag tag);
        AddGitBranchHereViewModel AddGitBranchHereViewModel(GitCommit gitCommit);
        AddGitBranchViewModel AddGitBranchViewModel(GitBranch branch);
        AddGitStashViewModel AddGitStashViewModel();
        AddGitTagViewModel AddGitTagViewModel(string objectish);
        /// <summary>
        /// This and AddOrUpdateAutomationConnectionViewMode below return the same dialog type: one
        /// starts from an optional account, the other from an existing connection. Because their
        /// names differ, passing null to either never causes an overload clash.
        /// </summary>
        AddOrUpdateAutomationConnectionViewModel AddOrUpdateAutomationConnectionViewModel(AutomationAccount account = null);
        AddOrUpdateAutomationConnectionViewModel AddOrUpdateAutomationConnectionViewMode(AutomationConnection connection);
        /// <summary>
        /// The credential dialog is overloaded by argument type. A call with no arguments binds to
        /// the account overload through its default. A bare null literal converts to both parameter
        /// types, so a cast such as (AutomationCredential)null makes the choice explicit.
        /// </summary>
        AddOrUpdateAutomationCredentialViewModel AddOrUpdateAutomationCredentialViewModel(AutomationCredential credential);
        AddOrUpdateAutomationCredentialViewModel AddOrUpdateAutomationCredentialViewModel(AutomationAccount account = null);
        /// <summary>
        /// Variables follow the same overload pattern as credentials: an existing variable for
        /// editing, or an optional account that a parameterless call fills with null.
        /// </summary>
        AddOrUpdateAutomationVariableViewModel AddOrUpdateAutomationVariableViewModel(AutomationVariable variable);
        AddOrUpdateAutomationVariableViewModel AddOrUpdateAutomationVariableViewModel(AutomationAccount account = null);
        /// <summary>
        /// Both the profile dialog and the remote dialog on the next line accept a null default, so
        /// they can be opened with no existing object.
        /// </summary>
        AddOrUpdateGitProfileViewModel AddOrUpdateGitProfileViewModel(GitProfile profile = null);
        AddOrUpdateGitRemoteViewModel AddOrUpdateGitRemoteViewModel(GitRemote remote = null);
        /// <summary>
        /// These two job-schedule overloads have no defaults, so callers always pass either the
        /// runbook or the existing job schedule. A null literal here also needs a cast to select
        /// one.
        /// </summary>
        AddOrUpdateJobScheduleViewModel AddOrUpdateJobScheduleViewModel(AutomationRunbook runbook);
        AddOrUpdateJobScheduleViewModel AddOrUpdateJobScheduleViewModel(AutomationJobSchedule jobSchedule);
        /// <summary>
        /// The runbook is required; the parameter argument defaults to null, so a two-argument call
        /// carries an existing parameter and a one-argument call does not.
        /// </summary>
        AddOrUpdateRunbookParameterViewModel AddOrUpdateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook, RunbookParameter runbookParameter = null);
        AddRunbookViewModel AddRunbookViewModel(string path, string author);
        AddSmartConnectionViewModel AddSmartConnectionViewModel();
        /// <summary>
        /// The account view model takes a SubscriptionViewModel parent, and SubscriptionViewModel
        /// itself takes a CloudViewModel parent. A caller therefore needs the higher level built
        /// first.
        /// </summary>
        AutomationAccountViewModel AutomationAccountViewModel(SubscriptionViewModel parent, AutomationAccount automationAccount);
        AutomationCertificateCollectionViewModel AutomationCertificateCollectionViewModel(AutomationAccount account);
        AutomationConnectionCollectionViewModel AutomationConnectionCollectionViewModel(AutomationAccount account);
        AutomationConnectionDataSourceViewModel AutomationConnectionDataSourceViewModel(ConnectionAssetDataSource dataSource, Activity activity);
        AutomationCredentialCollectionViewModel AutomationCredentialCollectionViewModel(AutomationAccount account);
        AutomationCredentialDataSourceViewModel AutomationCredentialDataSourceViewModel(CredentialAssetDataSource dataSource);
        AutomationJobScheduleViewModel AutomationJobScheduleViewModel(AutomationJobSchedule jobSchedule);
        /// <summary>
        /// A job view model is built from both the runbook and one of its jobs, so the caller must
        /// already hold both.
        /// </summary>
        AutomationJobViewModel AutomationJobViewModel(AutomationRunbook runbook, AutomationRunbookJob job);
        AutomationRunbookCollectionViewModel AutomationRunbookCollectionViewModel(SubscriptionViewModel parent, AutomationAccount account);
        AutomationScheduleCollectionViewModel AutomationScheduleCollectionViewModel(AutomationAccount account);
        AutomationScheduleViewModel AutomationScheduleViewModel(AutomationSchedule schedule);
        AutomationTestJobViewModel AutomationTestJobViewModel(AutomationRunbook runbook);
        AutomationVariableCollectionViewModel AutomationVariableCollectionViewModel(AutomationAccount account);
        AutomationVariableDataSourceViewModel AutomationVariableDataSourceViewModel(VariableAssetDataSource dataSource);
        AutomationWebhookCollectionViewModel AutomationWebhookCollectionViewModel(AutomationRunbook asset);
        CertificateAssetDataSourceViewModel CertificateAssetDataSourceViewModel(CertificateAssetDataSource dataSource);
        CloudViewModel CloudViewModel();
        CodeActivityCodeViewModel CodeActivityCodeViewModel(ICodeActivityViewModel parent);
        CodeViewerViewModel CodeViewerViewModel(Helpers.ICodeGenerator codeProvider);
        CommitChangesViewModel CommitChangesViewModel();
        /// <summary>
        /// The caller hands in a separate IDataSourceViewModelFactory alongside the data source.
        /// The operand view model does not receive this factory through the interface.
        /// </summary>
        ComparisonConditionOperandViewModel ComparisonConditionOperandViewModel(IDataSource dataSource, IDataSourceViewModelFactory viewModelFactory);
        /// <summary>
        /// Both this method and SmartConnectionFieldDefinition below return a base class, so
        /// callers see only the members declared on that base. The field definition and current
        /// string value are the only inputs.
        /// </summary>
        ConnectionFieldViewModelBase ConnectionFieldViewModel(AutomationConnectionFieldDefinition connectionField, string value);
        /// <summary>
        /// Constant-value editors are overloaded by the element type of options: plain strings or
        /// SmartOption items. A null options literal fits both overloads and needs a cast.
        /// </summary>
        ConstantValueDataSourceViewModel ConstantValueDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<string> options);
        ConstantValueDataSourceViewModel ConstantValueDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<SmartOption> options);
        CopySmartConnectionViewModel CopySmartConnectionViewModel(SmartConnection connection);
        AboutViewModel AboutViewModel();
        AccountMenuViewModel AccountMenuViewModel();
        /// <summary>
        /// The methods prefixed Create mostly return interfaces rather than concrete classes.
        /// Callers see only the interface type, whatever class the implementation returns.
        /// </summary>
        IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(Activity activity, string path);
        IActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook, Activity activity);
        AddOrUpdateTenantViewModel CreateAddOrUpdateTenantViewModel(Tenant tenant = null);
        /// <summary>
        /// The result is typed as IDialogViewModel&lt;SmartConnection&gt;, and the connection type
        /// argument is its only input. The import method below returns the non-generic
        /// IDialogViewModel instead.
        /// </summary>
        IDialogViewModel<SmartConnection> CreateAddSmartConnectionViewModel(SmartConnectionType connectionType);
        CloneFromAzureViewModel CloneFromAzureViewModel();
        CloneFromBitbucketViewModel CloneFromBitbucketViewModel();
        CloneFromGitHubEnterpriseViewModel CloneFromGitHubEnterpriseViewModel();
        CloneFromGitHubViewModel CloneFromGitHubViewModel();
        CloneFromGitLabOnPremViewModel CloneFromGitLabOnPremViewModel();
        CloneFromGitLabViewModel CloneFromGitLabViewModel();
        CloneFromUriViewModel CloneFromUriViewModel();
        CloneRepositoryViewModel CloneRepositoryViewModel();
        /// <summary>
        /// Like the operand method above, this takes a second factory, an
        /// IGraphicalConditionViewModelFactory, supplied by the caller together with the condition.
        /// </summary>
        IConditionViewModel CreateConditionViewModel(IGraphicalCondition condition, IGraphicalConditionViewModelFactory viewModelFactory);
        /// <summary>
        /// The two overloads differ only in the middle argument, a Parameter or a SmartFilter; both
        /// carry the parent activity and the data source. A null middle argument needs a cast.
        /// </summary>
        IDataSourceViewModel CreateDataSourceViewModel(Activity parent, Parameter parameter, IDataSource dataSource);
        IDataSourceViewModel CreateDataSourceViewModel(Activity parent, SmartFilter filter, IDataSource dataSource);
        DefaultDesignerViewModel DefaultDesignerViewModel();
        /// <summary>
        /// The branch view model comes back typed as the TreeNodeViewModel base class, not a
        /// branch-specific type.
        /// </summary>
        TreeNodeViewModel CreateGitBranchViewModel(GitBranch branch);
        GitHistoryViewModel GitHistoryViewModel();
        GitAuthenticationMenuViewModel GitAuthenticationMenuViewModel();
        /// <summary>
        /// The return type is RunbookStudioView, and the hosting provider is the only input.
        /// </summary>
        RunbookStudioView CreateGitHostProfileViewModel(GitProvider hostingProvider);
        GitProfilesViewModel GitProfilesViewModel();
        GitProfileViewModel GitProfileViewModel(GitProfile profile);
        /// <summary>
        /// The argument is a DynamicData group: repositories keyed by string, collected under one
        /// RecentlyUsedStatus value.
        /// </summary>
        GitRepositoryGroupViewModel GitRepositoryGroupViewModel(IGroup<GitRepository, string, RecentlyUsedStatus> group);
        IDialogViewModel CreateImportSmartConnectionsViewModel();
        InitGitRepositoryViewModel InitGitRepositoryViewModel();
        JobStreamDetailsViewModel JobStreamDetailsViewModel(AutomationJobStream jobStream);
        LicenseInformationViewModel LicenseInformationViewModel();
        NullDataSourceViewModel NullDataSourceViewModel();
        RecentFileListViewModel RecentFileListViewModel();
        ResolveSmartConnectionViewModel ResolveSmartConnectionViewModel(ISmartActivityViewModel activity);
        IRunbookElementViewModel CreateRunbookElementViewModel(IGraphicalRunbookViewModel runbook, RunbookElement runbookElement);
        IRunbookOutputTypeViewModel CreateRunbookOutputTypeViewModel(IGraphicalRunbookViewModel runbook, RunbookOutput output);
        IRunbookParameterViewModel CreateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook, RunbookParameter parameter);
        /// <summary>
        /// A runbook view model is created either from a runbook type plus a name, or from an
        /// existing IRunbook. Both overloads return IRunbookViewModel.
        /// </summary>
        IRunbookViewModel CreateRunbookViewModel(AutomationRunbookType runbookType, string name);
        IRunbookViewModel CreateRunbookViewModel(IRunbook runbook);
        ISmartFilterViewModel CreateSmartFilterViewModel(ISmartActivityViewModel parent, FilterValue filterValue);
        ISmartPropertyViewModel CreateSmartPropertyViewModel(ISmartActivityViewModel parent, Parameter parameter);
        /// <summary>
        /// These eleven CreateTaskViewModel overloads are picked by the compile-time type of the
        /// argument, not its runtime type. A variable typed IActivityViewModel binds to the
        /// IActivityViewModel overload even when it holds a JunctionActivityViewModel. An argument
        /// whose static type converts to two unrelated parameter interfaces does not compile
        /// without a cast.
        /// </summary>
        IRunbookStudioScreen CreateTaskViewModel(IRunbookElementViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(IActivityViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(ICodeActivityViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(ISmartActivityViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(ICommandActivityViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(JunctionActivityViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(RunbookActivityViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(IActivityLinkViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(IGraphicalRunbookViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(IScriptedRunbookViewModel parent);
        IRunbookStudioScreen CreateTaskViewModel(AutomationRunbookViewModel parent);
        /// <summary>
        /// The unassigned data-source view model takes no input and returns the
        /// IDataSourceViewModel interface.
        /// </summary>
        IDataSourceViewModel CreateUnassignedDataSourceViewModel();
        CustomParametersViewModel CustomParametersViewModel(IParameterizedActivityViewModel parent);
        ActiveRepositoryViewModel ActiveRepositoryViewModel();
        DiagnosticsViewModel DiagnosticsViewModel(string diagnostics);
        DiscoveryViewModel DiscoveryViewModel(ISmartActivityViewModel parent);
        EmptyStringConstantValueDataSourceViewModel EmptyStringConstantValueDataSourceViewModel();
        /// <summary>
        /// The condition editor and the exit condition builder both pair a parent with the
        /// IGraphicalCondition to edit.
        /// </summary>
        ActivityLinkConditionEditorViewModel ActivityLinkConditionEditorViewModel(IActivityLinkViewModel parent, IGraphicalCondition condition);
        ExitConditionBuilderViewModel ExitConditionBuilderViewModel(IActivityViewModel activity, IGraphicalCondition condition);
        ExplorerViewModel ExplorerViewModel();
        ExportSmartConnectionsViewModel ExportSmartConnectionsViewModel();
        FavoriteActivityViewModel FavoriteActivityViewModel(FavoriteActivity favorite);
        FileChangesViewModel FileChangesViewModel();
        FileChangeViewModel FileChangeViewModel(FileStatusEntry statusEntry);
        /// <summary>
        /// The node is a DynamicData tree node of GitFileSystemInfo keyed by string, and the parent
        /// is the working-directory interface. WorkingDirectoryViewModel at the end of the list
        /// returns a concrete working-directory type.
        /// </summary>
        FileSystemInfoViewModel FileSystemInfoViewModel(Node<GitFileSystemInfo, string> node, IWorkingDirectoryViewModel parent);
        ForcePushViewModel ForcePushViewModel(GitBranch branch);
        GitBranchesViewModel GitBranchesViewModel();
        GitChangeEntryViewModel GitChangeEntryViewModel(GitCommit commit, GitChangeEntry changeEntry);
        GitCommitDetailsViewModel GitCommitDetailsViewModel(GitCommit commit);
        GitCommitSummaryViewModel GitCommitSummaryViewModel(GitCommit commit);
        GitRemotesViewModel GitRemotesViewModel();
        GitRemoteViewModel GitRemoteViewModel(GitRemote remote);
        GitRepositoryListViewModel GitRepositoryListViewModel();
        GitRepositoryViewModel GitRepositoryViewModel(GitRepository repository);
        GitStashesViewModel GitStashesViewModel();
        GitStashViewModel GitStashViewModel(GitStash stash);
        GitTagsViewModel GitTagsViewModel();
        GitTagViewModel GitTagViewModel(GitTag tag);
        ImportTenantsViewModel ImportTenantsViewModel();
        InvocationActivityOutputViewModel InvocationActivityOutputViewModel(InvocationActivityType activityType, string outputPath);
        JobScheduleListViewModel JobScheduleListViewModel(AutomationRunbook runbook);
        JobStreamViewModel JobStreamViewModel(AutomationJobStream jobStream);
        JunctionActivityDesignerViewModel JunctionActivityDesignerViewModel(IActivityViewModel parent);
        MergeConflictsViewModel MergeConflictsViewModel();
        MergeConflictViewModel MergeConflictViewModel(FileStatusEntry statusEntry);
        NullConstantValueDataSourceViewModel NullConstantValueDataSourceViewModel();
        OutputTypeBrowserViewModel OutputTypeBrowserViewModel(InvocationActivityType activityType);
        ParameterListViewModel ParameterListViewModel(IParameterizedActivityViewModel parent);
        ParameterSetsViewModel ParameterSetsViewModel(ICommandActivityViewModel parent);
        /// <summary>
        /// A parameter set view model needs the command name as a separate string, since the
        /// ParameterSet argument is passed alongside it.
        /// </summary>
        ParameterSetViewModel ParameterSetViewModel(string commandName, ParameterSet parameterSet);
        ParameterViewModel ParameterViewModel(IParameterizedActivityViewModel parent, Parameter parameter);
        /// <summary>
        /// A command view model is identified by its module plus a command name string, rather than
        /// by a command object.
        /// </summary>
        PowerShellCommandViewModel PowerShellCommandViewModel(PowerShellModule moduleInfo, string commandName);
        PowerShellExpressionDataSourceViewModel PowerShellExpressionDataSourceViewModel(PowerShellExpressionDataSource dataSource, RunbookElement runbookElement);
        PowerShellModuleViewModel PowerShellModuleViewModel(PowerShellModule moduleInfo);
        ProductInformationViewModel ProductInformationViewModel();
        RenameGitBranchViewModel RenameGitBranchViewModel(GitBranch branch);
        RetryDataDataSourceViewModel RetryDataDataSourceViewModel(RetryDataDataSource dataSource);
        /// <summary>
        /// The job streams arrive as a DynamicData observable cache keyed by string, not as a plain
        /// list.
        /// </summary>
        RunbookJobStreamsViewModel RunbookJobStreamsViewModel(IObservableCache<AutomationJobStream, string> jobStreams);
        RunbookParameterDataSourceViewModel RunbookParameterDataSourceViewModel(RunbookParameterDataSource dataSource, IGraphicalRunbook runbook);
        RunbookTagsViewModel RunbookTagsViewModel(AutomationRunbook runbook);
        SetUpstreamBranchViewModel SetUpstreamBranchViewModel(GitBranch branch);
        /// <summary>
        /// The method name repeats the parameter type name but returns
        /// SmartConnectionFieldViewModelBase. It pairs with ConnectionFieldViewModel above for the
        /// smart-connection fields.
        /// </summary>
        SmartConnectionFieldViewModelBase SmartConnectionFieldDefinition(SmartConnectionFieldDefinition connectionField, string value);
        SmartConnectionsViewModel SmartConnectionsViewModel();
        SmartFilterListViewModel SmartFilterListViewModel(ISmartActivityViewModel parent);
        SmartModuleLicenseViewModel SmartModuleLicenseViewModel(SmartModuleLicense license);
        StartRunbookJobViewModel StartRunbookJobViewModel(AutomationRunbook runbook);
        StatusBarViewModel StatusBarViewModel();
        SubscriptionViewModel SubscriptionViewModel(CloudViewModel parent, Subscription subscription);
        TenantsViewModel TenantsViewModel();
        /// <summary>
        /// The runbook draft is required, while the read-only dictionary of string values defaults
        /// to null, so a one-argument call passes no values.
        /// </summary>
        TestJobParametersViewModel TestJobParametersViewModel(AutomationRunbookDraft runbookDraft, IReadOnlyDictionary<string, string> values = null);
        ToolboxViewModel ToolboxViewModel();
        UpdateCertificateAssetViewModel UpdateAutomationCertificateViewModel(AutomationCertificate certificate);
        /// <summary>
        /// This and UpdateWebhookViewModel below both return AddOrUpdateWebhookViewModel. One
        /// starts from an existing webhook, the other from a runbook plus a Uri.
        /// </summary>
        AddOrUpdateWebhookViewModel UpdateAutomationWebhookViewModel(AutomationWebhook webhook);
        UpdateScheduleAssetViewModel UpdateScheduleAssetViewModel(AutomationSchedule scheduleAsset);
        UpdateSmartConnectionViewModel UpdateSmartConnectionViewModel(SmartConnection connection);
        AddOrUpdateWebhookViewModel UpdateWebhookViewModel(AutomationRunbook runbook, Uri uri);
        UserOptionsViewModel UserOptionsViewModel();
        /// <summary>
        /// The validation result is FluentValidation's ValidationResult type, paired with the
        /// runbook name as a plain string.
        /// </summary>
        ValidationErrorsViewModel ValidationErrorsViewModel(string runbookName, FluentValidation.Results.ValidationResult validationResult);
        VersionControlMenuViewModel VersionControlMenuViewModel();
        /// <summary>
        /// The working-directory view model takes no arguments. FileSystemInfoViewModel above takes
        /// an IWorkingDirectoryViewModel parent, so a caller building file nodes needs a
        /// working-directory instance first.
        /// </summary>
        WorkingDirectoryViewModel WorkingDirectoryViewModel();
    }
}
