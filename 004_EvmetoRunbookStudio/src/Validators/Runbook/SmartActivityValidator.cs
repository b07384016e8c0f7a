/*
 * Validates a smart activity before it is saved or run. It checks that a connection is chosen,
 * that required discovery (cascading) parameters have smart values, that required ordinary
 * parameters have a data source, and that each filter's data source is filled in. The filter check
 * runs a private visitor over each filter's data source, and that visitor reports failures through
 * the shared validation context. Failures carry the activity as custom state, so a consumer can
 * trace each error back to its activity.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public class SmartActivityValidator : ParameterizedActivityValidator<SmartActivity>
    {
        public SmartActivityValidator()
        {
            // The whole activity is attached as custom state, in line with the filter failures,
            // which set CustomState to the instance being validated.
            RuleFor(x => x.ConnectionId)
                .NotEmpty()
                .WithState(x => x)
                .WithMessage("You must select a connection.");

            RuleFor(x => x)
                .Custom(MustConfigureMandatorySmartProperties);

            RuleFor(x => x)
                .Custom(MustConfigureMandatoryParameters);

            RuleFor(x => x)
                .Custom(MustConfigureFilters);
        }

        /// <summary>
        /// Pairs each stored filter value with its smart filter definition by id, then lets the
        /// visitor check the one kind of data source the filter uses.
        /// </summary>
        private static void MustConfigureFilters(SmartActivity activity, ValidationContext<SmartActivity> context)
        {
            foreach (FilterValue filter in activity.Filters)
            {
                if (!activity.TryGetSmartFilter(filter.Id, out SmartFilter? smartFilter))
                {
                    return;
                }

                // The visitor is built per filter, so every failure it reports names this filter's
                // display name and id.
                var visitor = new FilterValueVisitor(smartFilter, filter, context);
                filter.DataSource.Accept(visitor);
            }
        }

        private static void MustConfigureMandatoryParameters(SmartActivity activity, ValidationContext<SmartActivity> context)
        {
            // A null Design yields an empty sequence, so no parameter errors are reported. Only
            // required, non-cascading parameters are checked here; cascading ones are handled by
            // MustConfigureMandatorySmartProperties.
            IEnumerable<Parameter> parameters = activity.Design?.Parameters
                .Where(x => !x.IsCascading && x.IsRequired)
                ?? Enumerable.Empty<Parameter>();

            foreach (Parameter parameter in parameters)
            {
                activity.Parameters.TryGetValue(parameter.Id, out IDataSource? dataSource);

                // A missing entry and an explicit NullDataSource both count as unconfigured, so
                // either one raises the error.
                if (dataSource is null || dataSource is NullDataSource)
                {
                    context.AddError(parameter.Id, $"You must configure the '{parameter.DisplayName}' parameter.", activity);
                }
            }
        }

        private static void MustConfigureMandatorySmartProperties(SmartActivity activity, ValidationContext<SmartActivity> context)
        {
            // Required cascading (discovery) parameters are checked against SmartValues, a string
            // map, rather than against the data-source map used for ordinary parameters.
            IEnumerable<Parameter> parameters = activity.Design?.Parameters
                .Where(x => x.IsCascading && x.IsRequired)
                ?? Enumerable.Empty<Parameter>();

            foreach (Parameter parameter in parameters)
            {
                activity.SmartValues.TryGetValue(parameter.Id, out string? smartValue);

                if (!smartValue.IsNotNullOrEmpty())
                {
                    string error = $"You must configure the '{parameter.DisplayName}' discovery parameter.";
                    context.AddError(parameter.Id, error, activity);
                }
            }
        }

        /// <summary>
        /// Each Visit override checks only the field that identifies its own data source kind and
        /// adds one failure when that field is null or empty.
        /// </summary>
        private class FilterValueVisitor(SmartFilter? smartFilter, FilterValue filterValue, ValidationContext<SmartActivity> customContext) : DataSourceVisitorBase
        {
            private readonly SmartFilter? _smartFilter = smartFilter;
            private readonly FilterValue _filterValue = filterValue;
            private readonly ValidationContext<SmartActivity> _context = customContext;

            public override void Visit(ActivityOutputDataSource dataSource)
            {
                if(dataSource.ActivityName.IsNullOrEmpty())
                {
                    AddFailure("You must specify an activity");
                }
            }

            public override void Visit(CertificateAssetDataSource dataSource)
            {
                if (dataSource.CertificateName.IsNullOrEmpty())
                {
                    AddFailure("You must specify a certificate asset.");
                }
            }

            public override void Visit(ConnectionAssetDataSource dataSource)
            {
                if (dataSource.ConnectionName.IsNullOrEmpty())
                {
                    AddFailure("You must specify a connection asset.");
                }
            }

            public override void Visit(ConstantValueDataSource dataSource)
            {
                object? value = dataSource.Value;
                // The value is judged by its string form. A constant empty string fails, while an
                // integer 0 gives "0" and passes.
                if (value is null || value.ToString().IsNullOrEmpty())
                {
                    AddFailure("You must specify a value.");
                }
            }

            public override void Visit(CredentialAssetDataSource dataSource)
            {
                if(dataSource.CredentialName.IsNullOrEmpty())
                {
                    AddFailure("You must specify a credential asset.");
                }
            }

            public override void Visit(RunbookParameterDataSource dataSource)
            {
                if(dataSource.ParameterName.IsNullOrEmpty())
                {
                    AddFailure("You must specify a runbook parameter.");
                }
            }

            public override void Visit(PowerShellExpressionDataSource dataSource)
            {
                if(dataSource.Expression.IsNullOrEmpty())
                {
                    AddFailure("You must provide a PowerShell expression.");
                }
            }

            public override void Visit(VariableAssetDataSource dataSource)
            {
                if(dataSource.VariableName.IsNullOrEmpty())
                {
                    AddFailure("You must specify a variable asset.");
                }
            }

            /// <summary>
            /// A NullDataSource always fails, since it means no source was chosen.
            /// </summary>
            public override void Visit(NullDataSource dataSource) 
            {
                AddFailure("You must specify a data source.");
            }

            /// <summary>
            /// Builds the combined message, for example "The 'Region' filter is not configured
            /// correctly. You must specify a value.", and keys it by the smart filter's id. The
            /// filter value is passed as the attempted value.
            /// </summary>
            private void AddFailure(string errorMessage)
            {
                // The null-forgiving operator relies on MustConfigureFilters creating the visitor
                // only after TryGetSmartFilter has succeeded.
                string message = $"The '{_smartFilter!.DisplayName}' filter is not configured correctly. {errorMessage}";
                var validationFailure = new ValidationFailure(_smartFilter!.Id, message, _filterValue)
                        {
                            CustomState = _context.InstanceToValidate
                        };

                _context.AddFailure(validationFailure);
            }
        }
    }
}
