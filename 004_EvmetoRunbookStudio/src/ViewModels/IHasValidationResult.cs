using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides an interface for types which contain a validation result.
    /// </summary>
	public interface IHasValidationResult
	{
        /// <summary>
        /// Gets the current validation result.
        /// </summary>
		ValidationResult ValidationResult { get; }
	}
}
