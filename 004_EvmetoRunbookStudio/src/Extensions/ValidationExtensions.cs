/*
 * Narrows a FluentValidation result to the errors of one property, so a child view shows only its
 * own failures.
 */
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class ValidationExtensions
    {
        public static ValidationResult ForProperty(this ValidationResult source, string propertyName)
        {
            var errors = source.Errors.Where(x => x.PropertyName == propertyName).ToList();
            return new ValidationResult(errors);
        }
    }
}
