/*
 * Exposes a validation result, a Reset method and a Clone task whose result is a nullable bool.
 */
using System;
using System.Threading.Tasks;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IRepositorySelectorViewModel : IDisposable
{
    ValidationResult ValidationResult { get; }
    Task<bool?> Clone();
    void Reset();
}
