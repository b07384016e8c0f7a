/*
 * Each dialog request gets a view model from the injected factory, is shown modally through the
 * window manager, and the view model is disposed when its using block ends. The outcome comes back
 * in one of three ways: the raw bool? dialog result, a property read only when the result is true,
 * or the view model's Value read however the dialog closed. Message boxes for errors, warnings,
 * info and confirmations go through the same modal path using a MessageBoxViewModel. File and
 * folder pickers use the Win32 dialogs directly. Services come from Splat's Locator through
 * GetService, which throws when a type is not registered.
 */
using System;
using System.Linq;
using System.Windows;

using DynamicData.Kernel;

using EnsureThat;

using FluentResults;

using FluentValidation.Results;

using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces.Services;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

using Microsoft.Win32;

using Splat;

namespace Evmeto.RunbookStudio.Services
{
	/// <summary>
	/// Apart from the Team property, the only state is the two injected collaborators and the
	/// eagerly resolved registry. Every service property below resolves again on each read.
	/// </summary>
	public sealed class DialogService : IDialogService
	{
		/// <summary>
		/// Field initializers run before the constructor body, so IAzureResourceRegistry must
		/// already be registered in the Locator when this class is constructed. Otherwise
		/// GetService throws a RunbookStudioException from construction, before the argument checks
		/// below run.
		/// </summary>
		public IAzureResourceRegistry AzureResourceRegistry = GetService<IAzureResourceRegistry>();

		/// <summary>
		/// The filter is a '|'-separated list of description/pattern pairs. The first pair joins
		/// three patterns with ';', so it lists .runbook, .GraphRunbook and .ps1 files together and
		/// is the one the dialog selects first. Python files appear only under their own entry.
		/// </summary>
		private const string OpenRunbookFileFilter = "Runbook Files (*.runbook;*.GraphRunbook;*.ps1)|*.runbook;*.GraphRunbook;*.ps1" + "|Evmeto Runbook Files (*.runbook)|*.runbook" + "|Azure Runbook Files (*.GraphRunbook)|*.GraphRunbook" + "|PowerShell Files (*.ps1)|*.ps1" + "|Python Files (*.py)|*.py" + "|All Files (*.*)|*.*";

		private readonly IViewModelFactory _viewModelFactory;

		private readonly IWindowManager _windowManager;

		public DialogService(IWindowManager windowManager, IViewModelFactory viewModelFactory)
		{
			// EnsureThat throws ArgumentNullException for a null argument, so both fields are
			// non-null for the lifetime of the service.
			_windowManager = Ensure.That(windowManager, nameof(windowManager)).IsNotNull();
			_viewModelFactory = Ensure.That(viewModelFactory, nameof(viewModelFactory)).IsNotNull();
			// The team dialog service receives this instance, so its dialogs go through the same
			// window manager and message-box path.
			Team = new TeamDialogService(this, viewModelFactory);
		}

		/// <summary>
		/// This and the properties below resolve on every read rather than being cached, so a
		/// missing registration surfaces only when the property is first used, as a
		/// RunbookStudioException.
		/// </summary>
		public IRunbookSerializer RunbookSerializer => GetService<IRunbookSerializer>();
		public ITeamService TeamService => GetService<ITeamService>();
		public ITenantService TenantService => GetService<ITenantService>();
		public IUserOptions UserOptions => GetService<IUserOptions>();

		private IAzureService AzureService => GetService<IAzureService>();
		private IDiscoveryService DiscoveryService => GetService<IDiscoveryService>();
		private IDocumentManager DocumentManager => GetService<IDocumentManager>();
		private IFileService FileService => GetService<IFileService>();
		private ILicenseService LicenseService => GetService<ILicenseService>();
		private IMessageService MessageService => GetService<IMessageService>();
		private ISmartConnectionService SmartConnectionService => GetService<ISmartConnectionService>();

		public void ShowAboutDialog()
		{
			ApplicationStatus.IsBusy();
			AboutViewModel viewModel = _viewModelFactory.AboutViewModel();
			ShowDialog(viewModel);
		}

		public Optional<GitTag> ShowAddAnnotatedTagDialog(string objectish)
		{
			using (AddAnnotatedGitTagViewModel viewModel = _viewModelFactory.AddAnnotatedGitTagViewModel(objectish))
			{
				// Only an explicit true returns the tag; false or a null dialog result gives null
				// in its place. The return expression is evaluated before the using block disposes
				// the view model, so the tag is read while the view model is still alive.
				return (ShowDialog(viewModel) == true) ? viewModel.Tag : null;
			}
		}

		public Optional<GitBranch> ShowAddBranchDialog(GitBranch branch)
		{
			using (AddGitBranchViewModel viewModel = _viewModelFactory.AddGitBranchViewModel(branch))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.NewBranch : null;
			}
		}

		public Optional<GitBranch> ShowAddBranchFromTagDialog(GitTag tag)
		{
			using (AddGitBranchFromTagViewModel viewModel = _viewModelFactory.AddGitBranchFromTagViewModel(tag))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.Branch : null;
			}
		}

		public Optional<GitBranch> ShowAddBranchHereDialog(GitCommit commit)
		{
			using (AddGitBranchHereViewModel viewModel = _viewModelFactory.AddGitBranchHereViewModel(commit))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.Branch : null;
			}
		}

		public Optional<GitProfile> ShowAddOrUpdateGitProfileDialog(GitProfile profile = null)
		{
			using (AddOrUpdateGitProfileViewModel viewModel = _viewModelFactory.AddOrUpdateGitProfileViewModel(profile))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.Profile : null;
			}
		}

		public bool? ShowAddOrUpdateRemoteDialog(GitRemote remote = null)
		{
			using (AddOrUpdateGitRemoteViewModel viewModel = _viewModelFactory.AddOrUpdateGitRemoteViewModel(remote))
			{
				// The caller only learns whether the dialog was accepted; any created or edited
				// remote stays with the view model, which is disposed on return.
				return ShowDialog(viewModel);
			}
		}

		public bool? ShowAddScheduleAssetDialog(AutomationAccount automationAccount)
		{
			using (AddAutomationScheduleViewModel viewModel = _viewModelFactory.AddAutomationScheduleViewModel(automationAccount))
			{
				return ShowDialog(viewModel);
			}
		}

		public bool? ShowUpdateAssetDialog(AutomationAccount automationAccount, AutomationSchedule asset)
		{
			using (UpdateScheduleAssetViewModel viewModel = _viewModelFactory.UpdateScheduleAssetViewModel(asset))
			{
				return ShowDialog(viewModel);
			}
		}

		public bool? ShowAddOrUpdateTenantDialog(Tenant tenant = null)
		{
			using (AddOrUpdateTenantViewModel viewModel = _viewModelFactory.CreateAddOrUpdateTenantViewModel(tenant))
			{
				return ShowDialog(viewModel);
			}
		}

		public Optional<string> ShowAddRunbookDialog(string location, string author)
		{
			using (AddRunbookViewModel viewModel = _viewModelFactory.AddRunbookViewModel(location, author))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.FilePath : null;
			}
		}

		public Optional<SmartConnection> ShowAddSmartConnectionDialog()
		{
			using (AddSmartConnectionViewModel viewModel = _viewModelFactory.AddSmartConnectionViewModel())
			{
				// The dialog result is discarded. Whatever Value holds after the window closes is
				// returned, whether or not the user confirmed.
				ShowDialog(viewModel);

				return viewModel.Value;
			}
		}

		public Optional<GitStash> ShowAddStashDialog()
		{
			using (AddGitStashViewModel viewModel = _viewModelFactory.AddGitStashViewModel())
			{
				return (ShowDialog(viewModel) == true) ? viewModel.Stash : null;
			}
		}

		public Optional<GitTag> ShowAddTagDialog(string objectish)
		{
			using (AddGitTagViewModel viewModel = _viewModelFactory.AddGitTagViewModel(objectish))
			{
				// Unlike the annotated-tag dialog, the result is not checked here; Tag is returned
				// however the dialog was closed.
				ShowDialog(viewModel);
				return viewModel.Tag;
			}
		}

		public bool? ShowAddWebhookDialog(AutomationRunbook runbook, Uri uri)
		{
			using (AddOrUpdateWebhookViewModel viewModel = _viewModelFactory.UpdateWebhookViewModel(runbook, uri))
			{
				return ShowDialog(viewModel);
			}
		}

		public void ShowCloneRepositoryDialog()
		{
			using (CloneRepositoryViewModel viewModel = _viewModelFactory.CloneRepositoryViewModel())
			{
				ShowDialog(viewModel);
			}
		}

		public bool? ShowCommitChangesDialog()
		{
			using (CommitChangesViewModel viewModel = _viewModelFactory.CommitChangesViewModel())
			{
				return ShowDialog(viewModel);
			}
		}

		public Optional<SmartConnection> ShowCopySmartConnectionDialog(SmartConnection connection)
		{
			using (CopySmartConnectionViewModel viewModel = _viewModelFactory.CopySmartConnectionViewModel(connection))
			{
				ShowDialog(viewModel);

				return viewModel.Value;
			}
		}

		public void ShowDiagnosticsDialog(string diagnostics)
		{
			using (DiagnosticsViewModel viewModel = _viewModelFactory.DiagnosticsViewModel(diagnostics))
			{
				ShowDialog(viewModel);
			}
		}

		/// <summary>
		/// All modal view-model dialogs in this class, message boxes included, end up here. A null
		/// view model throws before any window is created.
		/// </summary>
		public bool? ShowDialog(IDialogViewModel viewModel)
		{
			EnsureArg.IsNotNull(viewModel, nameof(viewModel));
			return _windowManager.ShowDialog(viewModel);
		}

		public void ShowError(Exception exception)
		{
			Ensure.That(exception, nameof(exception)).IsNotNull();

			// Runbook Studio exceptions contain friendly error messages
			if (exception is RunbookStudioException rex)
			{
				HandleError(rex);
			}
			else
			{
				// Non-RunbookStudio exceptions show their raw Message under the default "Error"
				// caption.
				ShowError(exception.Message);
			}
		}

		public void ShowError(string message, string? caption = null)
		{
			// A null caption becomes "Error"; the message box result is discarded because only an
			// OK button is offered.
			ShowMessageBox(message, caption ?? "Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public bool? ShowExportSmartConnectionsDialog()
		{
			using (ExportSmartConnectionsViewModel viewModel = _viewModelFactory.ExportSmartConnectionsViewModel())
			{
				return ShowDialog(viewModel);
			}
		}

		public bool? ShowForcePushDialog(GitBranch branch)
		{
			using (ForcePushViewModel viewModel = _viewModelFactory.ForcePushViewModel(branch))
			{
				return ShowDialog(viewModel);
			}
		}

		public bool? ShowImportSmartConnectionsDialog()
		{
			using (IDialogViewModel viewModel = _viewModelFactory.CreateImportSmartConnectionsViewModel())
			{
				return ShowDialog(viewModel);
			}
		}

		public void ShowInfo(string message, string caption = "Info")
		{
			ShowMessageBox(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public void ShowInitGitRepositoryDialog()
		{
			using (InitGitRepositoryViewModel viewModel = _viewModelFactory.InitGitRepositoryViewModel())
			{
				ShowDialog(viewModel);
			}

		}

		public void ShowLicenseInformationDialog(SmartModuleLicense license)
		{
			using (SmartModuleLicenseViewModel viewModel = _viewModelFactory.SmartModuleLicenseViewModel(license))
			{
				ShowDialog(viewModel);
			}
		}

		public void ShowLicenseInformationDialog()
		{
			ApplicationStatus.IsBusy();
			using (LicenseInformationViewModel viewModel = _viewModelFactory.LicenseInformationViewModel())
			{
				ShowDialog(viewModel);
			}
		}

		public void ShowJobStreamDetails(AutomationJobStream jobStream)
		{
			using (JobStreamDetailsViewModel viewModel = _viewModelFactory.JobStreamDetailsViewModel(jobStream))
			{
				ShowDialog(viewModel);
			}
		}

		/// <summary>
		/// Null arguments fall back to an empty directory and file name and an all-files filter. On
		/// confirm, FileNames holds every chosen path, or one path when multiSelect is false. On
		/// cancel an empty array is returned, so callers never receive null.
		/// </summary>
		public string[] ShowOpenFileDialog(string? initialDirectory = null, bool multiSelect = false, string? filter = null, string? fileName = null)
		{
			OpenFileDialog dlg = new OpenFileDialog
			{
				InitialDirectory = initialDirectory ?? string.Empty, Multiselect = multiSelect, Filter = filter ?? "All Files (*.*)|*.*", FileName = fileName ?? string.Empty
			};
			if (dlg.ShowDialog() == true)
			{
				return dlg.FileNames;
			}

			return Array.Empty<string>();
		}

		public string? ShowOpenFolderDialog(string? selectedPath = null)
		{
			// Only a single folder can be picked; a null selectedPath leaves the starting folder
			// to the dialog.
			OpenFolderDialog dlg = new OpenFolderDialog
			{
				Title = "Select Folder", InitialDirectory = selectedPath, Multiselect = false
			};

			if (dlg.ShowDialog() == true)
			{
				return dlg.FolderName;
			}

			// Null here means the user cancelled, not that a folder was invalid.
			return null;
		}

		public string[] ShowOpenRunbookFileDialog()
		{
			// No initial directory is passed, so ShowOpenFileDialog sets an empty one and the
			// dialog chooses where to start.
			return ShowOpenFileDialog(multiSelect: true, filter: OpenRunbookFileFilter);
		}

		public Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch)
		{
			using (RenameGitBranchViewModel viewModel = _viewModelFactory.RenameGitBranchViewModel(branch))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.Branch : null;
			}
		}

		public bool? ShowResolveSmartConnectionDialog(ISmartActivityViewModel activity)
		{
			using (ResolveSmartConnectionViewModel viewModel = _viewModelFactory.ResolveSmartConnectionViewModel(activity))
			{
				return ShowDialog(viewModel);
			}
		}

		public bool? ShowRunbookTagsDialog(AutomationRunbook runbookAsset)
		{
			using (RunbookTagsViewModel viewModel = _viewModelFactory.RunbookTagsViewModel(runbookAsset))
			{
				return ShowDialog(viewModel);
			}
		}

		public string? ShowSaveFileDialog(string? fileName = null, string? filter = null, string? defaultExt = null)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				FileName = fileName == null ? string.Empty : System.IO.Path.GetFileName(fileName), Filter = filter ?? "All Files (*.*)|*.*"
			};

			// DefaultExt is left at the dialog's own default unless a non-empty extension is
			// given.
			if (!string.IsNullOrEmpty(defaultExt))
			{
				saveFileDialog.DefaultExt = defaultExt;
			}

			if (saveFileDialog.ShowDialog() == true)
			{
				return saveFileDialog.FileName;
			}

			// Cancelling returns null rather than an empty string.
			return null;
		}

		public Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch)
		{
			using (SetUpstreamBranchViewModel viewModel = _viewModelFactory.SetUpstreamBranchViewModel(branch))
			{
				return (ShowDialog(viewModel) == true) ? viewModel.Branch : null;
			}
		}

		public void ShowSmartConnectionsDialog()
		{
			using (SmartConnectionsViewModel viewModel = _viewModelFactory.SmartConnectionsViewModel())
			{
				ShowDialog(viewModel);
			}
		}

		public void ShowTenantsDialog()
		{
			using (TenantsViewModel viewModel = _viewModelFactory.TenantsViewModel())
			{
				ShowDialog(viewModel);
			}
		}

		public Optional<SmartConnection> ShowUpdateSmartConnectionDialog(SmartConnection connection)
		{
			using (UpdateSmartConnectionViewModel viewModel = _viewModelFactory.UpdateSmartConnectionViewModel(connection))
			{
				ShowDialog(viewModel);

				return viewModel.Value;
			}
		}

		public bool? ShowUpdateWebhookDialog(AutomationWebhook webhook)
		{
			using (AddOrUpdateWebhookViewModel viewModel = _viewModelFactory.UpdateAutomationWebhookViewModel(webhook))
			{
				return ShowDialog(viewModel);
			}
		}

		public void ShowUserOptionsDialog()
		{
			using (UserOptionsViewModel viewModel = _viewModelFactory.UserOptionsViewModel())
			{
				ShowDialog(viewModel);
			}
		}

		public bool? ShowValidationResultDialog(string runbookName, ValidationResult validationResult)
		{
			using (ValidationErrorsViewModel viewModel = _viewModelFactory.ValidationErrorsViewModel(runbookName, validationResult))
			{
				return ShowDialog(viewModel);
			}
		}

		public void ShowWarning(string message, string? caption = null)
		{
			ShowMessageBox(message, caption ?? "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		public void ShowWindow(IDialogViewModel viewModel)
		{
			EnsureArg.IsNotNull(viewModel, nameof(viewModel));
			_windowManager.ShowWindow(viewModel);
		}

		public MessageBoxResult ShowYesNoCancel(string message, string? caption = null)
		{
			MessageBoxResult result = ShowMessageBox(message, caption ?? "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			// ShowMessageBox reports None whenever the dialog did not close with true. For
			// example, a closed window with no button pressed is treated as Cancel, so callers
			// never have to handle None.
			if (result == MessageBoxResult.None)
			{
				return MessageBoxResult.Cancel;
			}

			return result;
		}

		public MessageBoxResult ShowYesOrNo(string message, string? caption = null)
		{
			MessageBoxResult result = ShowMessageBox(message, caption ?? "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result == MessageBoxResult.None)
			{
				// In a Yes/No prompt, dismissing the window without choosing counts as No.
				return MessageBoxResult.No;
			}

			return result;
		}

		public bool? ShowImportTenantsDialog()
		{
			using (ImportTenantsViewModel viewModel = _viewModelFactory.ImportTenantsViewModel())
			{
				return ShowDialog(viewModel);
			}
		}
		/// <summary>
		/// Created once in the constructor and never replaced.
		/// </summary>
		public ITeamDialogService Team { get; }

		public Optional<IGraphicalCondition> ShowActivityLinkConditionBuilder(IActivityLinkViewModel? parent, IGraphicalCondition? condition)
		{
			using (ActivityLinkConditionEditorViewModel viewModel = _viewModelFactory.ActivityLinkConditionEditorViewModel(parent, condition))
			{
				ShowDialog(viewModel);

				// The dialog result is not consulted; the condition the editor holds when it
				// closes is returned.
				return viewModel.Value;
			}
		}

		public Optional<RunbookParameter> ShowAddOrUpdateRunbookParameterDialog(IGraphicalRunbookViewModel runbook, RunbookParameter? parameter = null)
		{
			using (AddOrUpdateRunbookParameterViewModel viewModel = _viewModelFactory.AddOrUpdateRunbookParameterViewModel(runbook, parameter))
			{
				// The parameter is returned only when the dialog result is true, so a cancelled
				// edit yields null even if the view model changed its copy.
				return (ShowDialog(viewModel) == true) ? viewModel.RunbookParameter : null;
			}
		}

		public Optional<SmartConnection> ShowAddSmartConnectionDialog(SmartConnectionType connectionType)
		{
			// The factory returns the generic interface, so this overload depends only on Value
			// and not on a concrete view-model type.
			using (IDialogViewModel<SmartConnection> viewModel = _viewModelFactory.CreateAddSmartConnectionViewModel(connectionType))
			{
				ShowDialog(viewModel);

				return viewModel.Value;
			}
		}

		public Optional<IGraphicalCondition> ShowExitConditionBuilder(IActivityViewModel activity, IGraphicalCondition? condition)
		{
			using (ExitConditionBuilderViewModel viewModel = _viewModelFactory.ExitConditionBuilderViewModel(activity, condition))
			{
				ShowDialog(viewModel);

				return viewModel.Value;
			}
		}

		public Optional<OutputPathInfo> ShowOutputPathDialog(InvocationActivityType activityType)
		{
			using (OutputTypeBrowserViewModel viewModel = _viewModelFactory.OutputTypeBrowserViewModel(activityType))
			{
				ShowDialog(viewModel);

				return viewModel.Value;
			}
		}

		public void ShowError(System.Collections.Generic.IEnumerable<IError> errors)
		{
			// Messages are joined one per line. For example, errors "Name is required" and "Path
			// not found" give a two-line message under the "Error" caption. An empty sequence
			// still shows a message box with an empty message, and a null sequence makes Select
			// throw ArgumentNullException.
			string message = string.Join(Environment.NewLine, errors.Select(e => e.Message));
			ShowError(message);
		}

		public void ShowErrorsIfAny(Result result)
		{
			// Successful results show nothing, so this is safe to call after every operation.
			if (result.IsFailed)
			{
				ShowError(result.Errors);
			}
		}

		public void HandleError(RunbookStudioException exception)
		{
			Ensure.That(exception, nameof(exception)).IsNotNull();

			// Called by ShowError(Exception) for RunbookStudioException. It shows the message
			// under the "Error" caption.
			ShowError(exception.Message);
		}

		public Optional<TResult> ShowDialog<TResult>(IDialogViewModel<TResult> viewModel)
		{
			EnsureArg.IsNotNull(viewModel, nameof(viewModel));
			// The bool? result is discarded and Value is returned whatever the outcome. This
			// overload does not dispose the view model; the caller keeps ownership of it.
			_ = _windowManager.ShowDialog(viewModel);

			return viewModel.Value;
		}

		public void ShowPowerShellCodeDialog(ICodeGenerator codeProvider)
		{
			using (CodeViewerViewModel viewModel = _viewModelFactory.CodeViewerViewModel(codeProvider))
			{
				ShowDialog(viewModel);
			}
		}

		public bool? ShowRunbookJobDialog(AutomationAccount automationAccount, AutomationRunbook runbook, AutomationRunbookJob job)
		{
			using (AutomationJobViewModel viewModel = _viewModelFactory.AutomationJobViewModel(runbook, job))
			{
				return ShowDialog(viewModel);
			}
		}

		private static TService GetService<TService>()
		{
			// Splat returns null for an unregistered reference type, which is turned into a
			// RunbookStudioException naming the full type.
			TService service = Locator.Current.GetService<TService>();
			if (service == null)
			{
				throw new RunbookStudioException($"Could not resolve service with type {typeof(TService).FullName}.");
			}

			return service;
		}

		private MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
		{
			// A new view model is built for every message box and passed through ShowDialog, so
			// message boxes share the modal window path used by every other dialog here.
			MessageBoxViewModel viewModel = new MessageBoxViewModel(message, caption, buttons, image);

			// Any result other than true, including a null from a window closed without a choice,
			// collapses to None. ShowYesNoCancel and ShowYesOrNo then map None to Cancel or No.
			if (ShowDialog(viewModel) != true)
			{
				return MessageBoxResult.None;
			}

			// Result is only read after a true dialog result.
			return viewModel.Result;
		}
	}
}
