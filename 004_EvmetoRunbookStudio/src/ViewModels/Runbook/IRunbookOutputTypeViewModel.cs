/*
 * One runbook output type: an id, an editable type name, and both a Delete command and a Remove
 * method.
 */
#nullable enable

using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IRunbookOutputTypeViewModel : IReactiveObject
{
    ReactiveCommand<Unit, Unit> Delete { get; }
    string Id { get; }
    string? TypeName { get; set; }
    void Remove();
}
