/*
 * A parameterized activity whose Model is narrowed to InvokeRunbookActivity.
 */
#nullable enable

using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IRunbookActivityViewModel : IParameterizedActivityViewModel
{
    InvokeRunbookActivity Model { get; }
}
