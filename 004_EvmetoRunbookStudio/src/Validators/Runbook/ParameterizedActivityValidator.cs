/*
 * Adds a rule to every parameterized activity validator that checks each bound parameter's data
 * source has its key field filled in. MustConfigureParametersCorrectly walks the activity's
 * Parameters map and resolves each key to its Parameter metadata. It then hands the data source a
 * new Visitor built around that Parameter and the running validation context. Each Visit overload
 * tests one field and calls AddFailure, which writes straight into the shared context, so one
 * activity can collect one failure per misconfigured parameter.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public abstract class ParameterizedActivityValidator<T> : LoopableActivityValidator<T> where T : ParameterizedActivity
    {
        protected ParameterizedActivityValidator()
        {
            // The rule targets the whole activity rather than one property because the check needs
            // both the Parameters map and TryGetParameter; each failure gets its own property name
            // in AddFailure.
            RuleFor(x => x)
                .Custom(MustConfigureParametersCorrectly);
        }

        private static void MustConfigureParametersCorrectly(T activity, ValidationContext<T> validationContext)
        {
            foreach ((string key, IDataSource dataSource) in activity.Parameters)
            {
                // Keys with no matching Parameter metadata are skipped without a failure, because
                // both the message and the property name come from that metadata.
                if (!activity.TryGetParameter(key, out var parameter))
                {
                    continue;
                }

                // A new visitor for each entry keeps every failure tied to the parameter being
                // visited.
                var visitor = new Visitor(parameter, validationContext);
                dataSource.Accept(visitor);
            }
        }

        private class Visitor(Parameter parameter, ValidationContext<T> customContext) : DataSourceVisitorBase
        {
            private readonly Parameter _parameter = parameter;
            private readonly ValidationContext<T> _customContext = customContext;

            public override void Visit(ActivityOutputDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.ActivityName))
                {
                    AddFailure("You must specify an activity");
                }
            }

            public override void Visit(CertificateAssetDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.CertificateName))
                {
                    AddFailure("You must specify a certificate asset.");
                }
            }

            public override void Visit(ConnectionAssetDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.ConnectionName))
                {
                    AddFailure("You must specify a connection asset.");
                }
            }

            public override void Visit(ConstantValueDataSource dataSource)
            {
                // The check uses the text form, so a Value of 0 gives "0" and passes, while a
                // Value whose ToString is empty fails just as null does.
                if (dataSource.Value == null || string.IsNullOrEmpty(dataSource.Value.ToString()))
                {
                    AddFailure("You must specify a value.");
                }
            }

            public override void Visit(CredentialAssetDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.CredentialName))
                {
                    AddFailure("You must specify a credential asset.");
                }
            }

            public override void Visit(RunbookParameterDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.ParameterName))
                {
                    AddFailure("You must specify a runbook parameter.");
                }
            }

            public override void Visit(PowerShellExpressionDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.Expression))
                {
                    AddFailure("You must provide a PowerShell expression.");
                }
            }

            public override void Visit(VariableAssetDataSource dataSource)
            {
                if (string.IsNullOrEmpty(dataSource.VariableName))
                {
                    AddFailure("You must specify a variable asset.");
                }
            }

            /// <summary>
            /// An unbound parameter is reported only when _parameter.IsRequired is set. Any other
            /// parameter may stay unbound without a failure.
            /// </summary>
            public override void Visit(NullDataSource dataSource)
            {
                if (_parameter.IsRequired)
                {
                    AddFailure("You must configure all mandatory parameters.");
                }
            }

            private void AddFailure(string errorMessage)
            {
                // For a parameter shown as Path with an empty expression, the message reads: The
                // 'Path' parameter is not configured correctly. You must provide a PowerShell
                // expression.
                var message = $"The '{_parameter.DisplayName}' parameter is not configured correctly. {errorMessage}";
                // The property name is the parameter's Id, the attempted value is the Parameter
                // itself, and CustomState holds the activity under validation, so a consumer can
                // trace the failure back to both.
                var failure = new FluentValidation.Results.ValidationFailure(_parameter.Id, message, _parameter)
                {
                    CustomState = _customContext.InstanceToValidate
                };

                _customContext.AddFailure(failure);
            }
        }
    }
}
