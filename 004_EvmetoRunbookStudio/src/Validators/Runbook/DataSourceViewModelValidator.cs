/*
 * Checks that an operand's data source is configured. It passes DataSource to a visitor that has
 * one Visit overload per concrete data source type. Each overload returns either None or a single
 * failure with a message for that type. MustConfigure adds the failure, if any, to the validation
 * context. Most overloads check only the field that identifies the source, using
 * string.IsNullOrEmpty, so a whitespace-only name passes. NullDataSource always fails, and the
 * empty-string, null-constant and retry sources always pass.
 */
using DynamicData.Kernel;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public sealed class DataSourceViewModelValidator : AbstractValidator<IDataSourceViewModel>
    {
        public DataSourceViewModelValidator()
        {
            RuleFor(x => x.DataSource)
                .Custom(MustConfigure);
        }

        private static void MustConfigure( 
            IDataSource dataSource, 
            ValidationContext<IDataSourceViewModel> context)
        {
            var validatingVisitor = new Visitor();
            // Accept calls the Visit overload that matches the runtime type, so each data source
            // yields at most one failure.
            var result = dataSource.Accept(validatingVisitor);
            if (result.HasValue)
            {
                // The failure is added only when the visitor returned a value. None means the data
                // source is configured.
                context.AddFailure(result.Value);
            }
        }

        /// <summary>
        /// The visitor has no state. Optional from DynamicData.Kernel carries either nothing or one
        /// ValidationFailure.
        /// </summary>
        private class Visitor : IDataSourceVisitor<Optional<ValidationFailure>>
        {
            public Optional<ValidationFailure> Visit(ActivityOutputDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.ActivityName))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify an activity.");
            }

            public Optional<ValidationFailure> Visit(CertificateAssetDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.CertificateName))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify a certificate.");
            }

            /// <summary>
            /// Failures are created with an empty property name, and the message alone describes
            /// the problem.
            /// </summary>
            private static ValidationFailure CreateFailure(string errorMessage)
            {
                return new ValidationFailure(string.Empty, errorMessage);
            }

            public Optional<ValidationFailure> Visit(ConnectionAssetDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.ConnectionName))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify a connection asset.");
            }

            public Optional<ValidationFailure> Visit(ConstantValueDataSource dataSource)
            {
                var value = dataSource.Value;

                // Null fails before ToString is called. The text form is then tested, so the
                // integer 0 gives "0" and passes, while an empty string value fails.
                if ((value is not null) && !string.IsNullOrEmpty(value.ToString()))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify a value.");
            }

            public Optional<ValidationFailure> Visit(CredentialAssetDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.CredentialName))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify a credential asset.");
            }

            /// <summary>
            /// Always valid, unlike ConstantValueDataSource, where an empty or null value fails.
            /// </summary>
            public Optional<ValidationFailure> Visit(EmptyStringConstantValueDataSource dataSource)
            {
                return Optional<ValidationFailure>.None;
            }

            /// <summary>
            /// Always valid, although ConstantValueDataSource with a null value would fail.
            /// </summary>
            public Optional<ValidationFailure> Visit(NullConstantValueDataSource dataSource)
            {
                return Optional<ValidationFailure>.None;
            }

            public Optional<ValidationFailure> Visit(RunbookParameterDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.ParameterName))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify a runbook parameter.");
            }

            public Optional<ValidationFailure> Visit(PowerShellExpressionDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.Expression))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must provide a PowerShell expression.");
            }

            public Optional<ValidationFailure> Visit(VariableAssetDataSource dataSource)
            {
                if (!string.IsNullOrEmpty(dataSource.VariableName))
                {
                    return Optional<ValidationFailure>.None;
                }

                return CreateFailure($"You must specify a variable asset.");
            }

            /// <summary>
            /// Always fails, so a NullDataSource operand must be replaced with another data source
            /// before validation passes.
            /// </summary>
            public Optional<ValidationFailure> Visit(NullDataSource dataSource)
            {
                return CreateFailure($"You must configure the operand.");
            }

            /// <summary>
            /// No field is checked for this data source type, so it always passes.
            /// </summary>
            public Optional<ValidationFailure> Visit(RetryDataDataSource dataSource)
            {
                return Optional<ValidationFailure>.None;
            }
        }
    }
}
