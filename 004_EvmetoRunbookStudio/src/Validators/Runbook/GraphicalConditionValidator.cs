/*
 * Validates a condition tree by its runtime type. Comparison conditions check both operands.
 * Groups need at least one child and send each child back through the parent validator, so nesting
 * of any depth is covered.
 */
using System.Linq;
using System.Xml.XPath;
using EnsureThat;
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    /// <summary>
    /// Validator for graphical instances of a <see cref="IConditionViewModel"/>
    /// </summary>
    internal class GraphicalConditionValidator : AbstractValidator<IConditionViewModel>
    {
        /// <summary>
        /// Create a new instance
        /// </summary>
        public GraphicalConditionValidator()
        {
            // Each When branch casts to the type it matched, so a condition of any other type
            // passes with no rules applied.
            When(x => x is ComparisonConditionViewModel, () =>
            {
                RuleFor(x => x as ComparisonConditionViewModel).SetValidator(new ComparisonConditionValidator());
            });

            When(x => x is ConditionGroupViewModel, () =>
            {
                // Passing this lets the group validator dispatch nested groups and comparisons
                // back through the same type checks.
                RuleFor(x => x as ConditionGroupViewModel).SetValidator(new ConditionGroupValidator(this));
            });
        }

        private class ConditionGroupValidator : AbstractValidator<ConditionGroupViewModel>
        {
            public ConditionGroupValidator(GraphicalConditionValidator parent)
            {
                // An empty group is reported here because RuleForEach finds nothing to check in an
                // empty list.
                RuleFor(x => x.Conditions)
                    .Must(x => x.Any()).WithMessage("You must configure at least one condition.");

                RuleForEach(x => x.Conditions)
                    .SetValidator(parent);
            }
        }
        internal class ComparisonConditionValidator : AbstractValidator<ComparisonConditionViewModel>
        {
            private readonly DataSourceViewModelValidator _dataSourceValidator;

            /// <summary>
            /// Create a new instance
            /// </summary>
            public ComparisonConditionValidator()
            {
                _dataSourceValidator = new DataSourceViewModelValidator();

                // An operand whose data source is a NullDataSource counts as unconfigured and gets
                // its own message, separate from the errors of the data-source validator.
                RuleFor(x => x.LeftOperand)
                    .Must(x => x.DataSource is not Shared.Models.NullDataSource).WithMessage("You must configure the left condition operand.");

                // The condition is tested for null before its operand goes to the single shared
                // DataSourceViewModelValidator instance.
                When(x => x != null, () =>
                {
                    RuleFor(x => x.LeftOperand).SetValidator(_dataSourceValidator);
                });

                RuleFor(x => x.RightOperand)
                    .Must(x => x.DataSource is not Shared.Models.NullDataSource).WithMessage("You must configure the right condition operand.");

                When(x => x != null, () =>
                {
                    RuleFor(x => x.RightOperand).SetValidator(_dataSourceValidator);
                });
            }
        }
    }
}
