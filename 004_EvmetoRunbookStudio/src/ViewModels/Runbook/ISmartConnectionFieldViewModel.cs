/*
 * One field of a connection form: its name, type, help text, browser type, required flag and
 * value, plus a settable validation result.
 */
#nullable enable
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ISmartConnectionFieldViewModel
{
    BrowserType BrowserType { get; }
    bool HasValue { get; }
    string? HelpText { get; }
    bool IsRequired { get; }
    string? Name { get; }
    string? TypeName { get; }
    string Value { get; }
    ValidationResult ValidationResult { get; set; }
}
