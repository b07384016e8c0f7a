/*
 * Holds parameter values for a test run of a runbook draft, passing the draft's parameters and any
 * supplied values to the base class. It overrides only validation, using one static validator
 * shared by all instances.
 */
using System.Collections.Generic;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators.Automation;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public sealed class TestJobParametersViewModel : RunbookJobViewModelBase
	{
		private static readonly TestJobParametersValidator Validator = new TestJobParametersValidator();

		public TestJobParametersViewModel(AutomationRunbookDraft runbookDraft, IMessageService messageService, IReadOnlyDictionary<string, string> values)
			: base(runbookDraft.Parameters, messageService, values)
		{
		}

		protected override async System.Threading.Tasks.Task<ValidationResult> DoValidate()
		{
			return await Validator.ValidateAsync(this);
		}
	}
}
