/*
 * Warns when an activity refers to a runbook or automation asset that the Azure service cannot
 * find in the active automation account. Two whole-object rules are registered, each guarded by a
 * type test. One looks up an invoke-runbook activity's Name through the service. The other walks a
 * parameterized activity's parameters and lets a DataSourceVisitor look up the asset each data
 * source names. Each visitor override returns null when the lookup succeeds and a
 * ValidationFailure otherwise, and the caller turns any such failure into a warning before adding
 * it, so a missing asset is never reported as an error.
 */
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class RunbookAssetDependencyValidator : AbstractValidator<Activity>
    {
        private readonly IAzureService _azureService;

        public RunbookAssetDependencyValidator(IAzureService azureService)
        {
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));

            RuleFor(x => x)
                .Custom(OnInvokeRunbookActivity)
                .When(x => x is InvokeRunbookActivity);

            RuleFor(x => x)
                .Custom(OnParameterizedActivity)
                .When(x => x is ParameterizedActivity);
        }

        private void OnInvokeRunbookActivity(Activity activity, ValidationContext<Activity> context)
        {
            // This repeats the When guard so that the cast is available; the early return also
            // leaves the method harmless if it runs without the guard.
            if (activity is not InvokeRunbookActivity invokeRunbookActivity)
            {
                return;
            }

            // The activity's Name is the runbook name looked up; a non-null result means the
            // runbook exists and no warning is added.
            if (_azureService.FindRunbookByName(invokeRunbookActivity.Name) != null)
            {
                return;
            }

            var warning = $"The automation account '{_azureService.ActiveAutomationAccount}' does not have a runbook named '{invokeRunbookActivity.Name}'.";
            context.AddWarning(warning, invokeRunbookActivity.Name);
        }

        private void OnParameterizedActivity(Activity activity, ValidationContext<Activity> context)
        {
            if (activity is not ParameterizedActivity parameterizedActivity)
            {
                return;
            }

            foreach ((string key, IDataSource dataSource) in parameterizedActivity.Parameters)
            {
                // Keys with no Parameter metadata are skipped, because the visitor needs the
                // parameter's DisplayName for its message.
                if (!parameterizedActivity.TryGetParameter(key, out var parameter))
                {
                    continue;
                }

                var parameterName = parameter.DisplayName;
                var visitor = new DataSourceVisitor(_azureService, parameterName);

                // A null result means the visitor reported no problem for this data source.
                var result = dataSource.Accept(visitor);
                if (result != null)
                {
                    // The visitor creates failures with the default severity, and they are forced
                    // to Warning here. CustomState is set to the activity's name, not to the
                    // activity object.
                    result.Severity = Severity.Warning;
                    result.CustomState = activity.Name;
                    context.AddFailure(result);
                }
            }
        }

        private class DataSourceVisitor : DataSourceVisitorBase<ValidationFailure>
        {
            private IAzureService _azureService;
            private string _parameterName;

            public DataSourceVisitor(IAzureService azureService, string parameterName)
            {
                _azureService = azureService;
                _parameterName = parameterName;
            }

            /// <summary>
            /// Falls back to the text Unknown when there is no active account or it has no name, so
            /// a message never shows an empty account name.
            /// </summary>
            private string AccountName => _azureService.ActiveAutomationAccount?.Name ?? "Unknown";

            public override ValidationFailure? Visit(CertificateAssetDataSource dataSource)
            {
                if (_azureService.FindCertificateByName(dataSource.CertificateName) != null)
                {
                    return null;
                }

                // For example, a parameter Cert bound to a certificate MyCert that is absent from
                // account Prod gives: The parameter 'Cert' references certificate asset 'MyCert'
                // which does not exist in 'Prod'. The failure's property name is the parameter's
                // display name.
                var message = $"The parameter '{_parameterName}' references certificate asset '{dataSource.CertificateName}' which does not exist in '{AccountName}'.";
                return new ValidationFailure(_parameterName, message);
            }

            public override ValidationFailure? Visit(ConnectionAssetDataSource dataSource)
            {
                if (_azureService.FindConnectionByName(dataSource.ConnectionName) != null)
                {
                    return null;
                }

                var message = $"The parameter '{_parameterName}' references connection asset '{dataSource.ConnectionName}' which does not exist in '{AccountName}'.";
                return new ValidationFailure(_parameterName, message);
            }

            public override ValidationFailure? Visit(CredentialAssetDataSource dataSource)
            {
                if (_azureService.FindCredentialByName(dataSource.CredentialName) != null)
                {
                    return null;
                }

                var message = $"The parameter '{_parameterName}' references credential asset '{dataSource.CredentialName}' which does not exist in '{AccountName}'.";
                return new ValidationFailure(_parameterName, message);
            }

            public override ValidationFailure? Visit(VariableAssetDataSource dataSource)
            {
                if (_azureService.FindVariableByName(dataSource.VariableName) != null)
                {
                    return null;
                }

                var message = $"The parameter '{_parameterName}' references variable asset '{dataSource.VariableName}' which does not exist in '{AccountName}'.";
                return new ValidationFailure(_parameterName, message);
            }
        }
    }
}
