/*
 * Collects a host and parameter values for starting a runbook job and checks them with one static
 * validator shared by all instances. The constructor sets the host options from the runbook
 * service and picks the first one while change notifications are suppressed. DoSave starts the
 * job, keeps the typed outcome in Value and passes the untyped outcome to Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public sealed class StartRunbookJobViewModel : RunbookJobViewModelBase
	{
		private readonly IAutomationRunbookService _runbookService;
		private string _runOn;
		private static readonly StartRunbookJobValidator Validator = new StartRunbookJobValidator();

		public StartRunbookJobViewModel(AutomationRunbook runbook, IAutomationRunbookService runbookService, IMessageService messageService)
			: base(runbook.Parameters, messageService, null)
		{
			_runbookService = EnsureThat.EnsureArg.IsNotNull(runbookService, nameof(runbookService));

			// The suppression lasts until the constructor ends, so setting the initial RunOn
			// raises no change notification.
			using var _ = SuppressChangeNotifications();

			Runbook = EnsureThat.EnsureArg.IsNotNull(runbook, nameof(runbook));
			RunOnOptions = _runbookService.ListHosts(Runbook);
			// When the service lists no hosts, RunOn becomes an empty string rather than null.
			RunOn = RunOnOptions.FirstOrDefault() ?? string.Empty;
		}

		public AutomationRunbook Runbook { get; }

		public string RunOn
		{
			get => _runOn;
			set => this.RaiseAndSetIfChanged(ref _runOn, value);
		}

		public IReadOnlyList<string> RunOnOptions { get; }

		public Result<AutomationRunbookJob> Value { get; private set; }

		protected override async Task DoSave()
		{
			Value = await _runbookService.StartRunbookAsync(Runbook, RunOn, ParameterValues);
			// ToResult keeps the success or errors but drops the job, so Result carries only the
			// outcome.
			Result = Value.ToResult();
		}

		protected override async Task<ValidationResult> DoValidate()
		{
			return await Validator.ValidateAsync(this);
		}
	}
}
