/*
 * A read-only view of one runbook parameter, with its name, type, position and required flag, plus
 * Update and Delete commands.
 */
#nullable enable
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IRunbookParameterViewModel
{
    ReactiveCommand<Unit, Unit> Delete { get; }
    string? Description { get; }
    string Id { get; }
    bool IsRequired { get; }
    string? Name { get; }
    int Position { get; }
    string? TypeName { get; }
    ReactiveCommand<Unit, Unit> Update { get; }
}
