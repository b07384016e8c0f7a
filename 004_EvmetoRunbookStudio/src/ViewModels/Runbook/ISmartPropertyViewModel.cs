/*
 * A labeled property with an id, a description, a mandatory flag and an untyped, settable value.
 */
#nullable enable

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ISmartPropertyViewModel
{
    string? Description { get; }
    string? Id { get; }
    bool IsMandatory { get; }
    string? Label { get; }
    object? Value { get; set; }
}
