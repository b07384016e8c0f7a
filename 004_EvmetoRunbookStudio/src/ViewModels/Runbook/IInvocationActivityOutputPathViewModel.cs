/*
 * Exposes an output path result that may be absent, using DynamicData's Optional.
 */
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IInvocationActivityOutputPathViewModel
{
    Optional<OutputPathInfo> Result { get; }
}
