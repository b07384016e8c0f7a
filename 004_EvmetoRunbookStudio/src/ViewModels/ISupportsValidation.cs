using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides an interface to for types which support validation.
    /// </summary>
	public interface ISupportsValidation : IHasValidationResult
	{
        /// <summary>
        /// Validates the current instance.
        /// </summary>
        ValidationResult Validate();
	}
}
