/*
 * Validator with no rules for any type, so every instance validates without errors.
 */
using FluentValidation;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class DefaultValidator<T> : AbstractValidator<T>
    {
    }
}
