/*
 * Declares the application's dialog surface: editors for Git objects, runbook parameters, tenants,
 * smart connections, schedules and webhooks, plus file and folder pickers and message boxes.
 * Editors that produce an object return DynamicData's Optional<T>, which holds either the value or
 * nothing, so a caller tests for a value instead of checking for null. Other dialogs return a
 * nullable bool, the same shape as a WPF dialog result, or return nothing. Arbitrary view models
 * can be shown through ShowDialog, which returns a nullable bool, or ShowWindow, which returns
 * nothing. Team dialogs are reached through the separate Team property.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DynamicData.Kernel;
using FluentResults;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces.Services;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Services
{
    public interface IDialogService
    {
        /// <summary>
        /// Team-related dialogs are declared on their own interface and reached through this
        /// property, not through members of this one.
        /// </summary>
        ITeamDialogService Team { get; }
        void ShowAboutDialog();

        /// <summary>
        /// Gets a condition for an activity link; an empty Optional means no condition came back,
        /// as distinct from a condition value.
        /// </summary>
        Optional<IGraphicalCondition> ShowActivityLinkConditionBuilder(IActivityLinkViewModel parent, IGraphicalCondition condition);

        Optional<GitTag> ShowAddAnnotatedTagDialog(string objectish);
        Optional<GitBranch> ShowAddBranchDialog(GitBranch branch);
        Optional<GitBranch> ShowAddBranchFromTagDialog(GitTag tag);
        Optional<GitBranch> ShowAddBranchHereDialog(GitCommit commit);
        /// <summary>
        /// Passing no profile uses the null default, so the same method serves both the add and the
        /// update form.
        /// </summary>
        Optional<GitProfile> ShowAddOrUpdateGitProfileDialog(GitProfile profile = null);
        bool? ShowAddOrUpdateRemoteDialog(GitRemote remote = null);
        /// <summary>
        /// The runbook is required and the parameter is optional, defaulting to null.
        /// </summary>
        Optional<RunbookParameter> ShowAddOrUpdateRunbookParameterDialog(IGraphicalRunbookViewModel runbook, RunbookParameter parameter = null);
        bool? ShowAddOrUpdateTenantDialog(Tenant tenant = null);
        Optional<string> ShowAddRunbookDialog(string location, string author);
        bool? ShowAddScheduleAssetDialog(AutomationAccount automationAccount);
        /// <summary>
        /// The overload with a connection type fixes the type up front; the parameterless overload
        /// on the next member leaves it open.
        /// </summary>
        Optional<SmartConnection> ShowAddSmartConnectionDialog(SmartConnectionType connectionType);

        Optional<SmartConnection> ShowAddSmartConnectionDialog();

        Optional<GitStash> ShowAddStashDialog();

        Optional<GitTag> ShowAddTagDialog(string objectish);
        bool? ShowAddWebhookDialog(AutomationRunbook runbook, Uri uri);

        void ShowCloneRepositoryDialog();
        bool? ShowCommitChangesDialog();
        Optional<SmartConnection> ShowCopySmartConnectionDialog(SmartConnection connection);
        void ShowDiagnosticsDialog(string diagnostics);
        /// <summary>
        /// Shows any dialog view model and passes back a nullable bool, unlike ShowWindow further
        /// down, which returns nothing.
        /// </summary>
        bool? ShowDialog(IDialogViewModel viewModel);
        /// <summary>
        /// One of three ShowError overloads: a message with an optional caption, an exception, or a
        /// sequence of FluentResults errors.
        /// </summary>
        void ShowError(string message, string caption = null);
        void ShowError(Exception exception);
        Optional<IGraphicalCondition> ShowExitConditionBuilder(IActivityViewModel activity, IGraphicalCondition condition);
        bool? ShowExportSmartConnectionsDialog();
        bool? ShowForcePushDialog(GitBranch branch);
        bool? ShowImportSmartConnectionsDialog();
        bool? ShowImportTenantsDialog();
        /// <summary>
        /// Unlike ShowError and ShowWarning, whose captions default to null, the caption here
        /// defaults to "Info".
        /// </summary>
        void ShowInfo(string message, string caption = "Info");
        void ShowInitGitRepositoryDialog();
        void ShowJobStreamDetails(AutomationJobStream jobStream);
        void ShowLicenseInformationDialog(SmartModuleLicense license);
        void ShowLicenseInformationDialog();
        /// <summary>
        /// Returns an array so that several paths can come back when multiSelect is true; every
        /// argument is optional.
        /// </summary>
        string[] ShowOpenFileDialog(string initialDirectory = null, bool multiSelect = false, string filter = null, string fileName = null);
        string ShowOpenFolderDialog(string selectedPath = null);
        string[] ShowOpenRunbookFileDialog();
        Optional<OutputPathInfo> ShowOutputPathDialog(InvocationActivityType activityType);
        void ShowPowerShellCodeDialog(ICodeGenerator codeProvider);
        Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch);
        bool? ShowResolveSmartConnectionDialog(ISmartActivityViewModel activity);
        bool? ShowRunbookTagsDialog(AutomationRunbook runbookAsset);
        string ShowSaveFileDialog(string fileName = null, string filter = null, string defaultExt = null);
        Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch);
        void ShowSmartConnectionsDialog();
        void ShowTenantsDialog();
        bool? ShowUpdateAssetDialog(AutomationAccount automationAccount, AutomationSchedule asset);
        Optional<SmartConnection> ShowUpdateSmartConnectionDialog(SmartConnection connection);
        bool? ShowUpdateWebhookDialog(AutomationWebhook webhook);
        void ShowUserOptionsDialog();
        bool? ShowValidationResultDialog(string runbookName, ValidationResult validationResult);
        void ShowWarning(string message, string caption = null);
        void ShowWindow(IDialogViewModel viewModel);
        /// <summary>
        /// Returns the WPF MessageBoxResult, so callers compare it with its Yes, No and Cancel
        /// values.
        /// </summary>
        MessageBoxResult ShowYesNoCancel(string message, string caption = null);
        MessageBoxResult ShowYesOrNo(string message, string caption = null);
        void ShowError(IEnumerable<IError> errors);
        /// <summary>
        /// Takes a FluentResults Result, whose errors can be shown through the
        /// IEnumerable&lt;IError&gt; overload of ShowError.
        /// </summary>
        void ShowErrorsIfAny(Result result);
    }
}
