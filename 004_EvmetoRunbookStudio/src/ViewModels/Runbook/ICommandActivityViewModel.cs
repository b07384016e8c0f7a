/*
 * Adds a module name and a choice among parameter sets to a parameterized activity; only
 * ParameterSet is settable.
 */
#nullable enable

using System.Collections.Generic;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ICommandActivityViewModel : IParameterizedActivityViewModel
{
    string ModuleName { get; }
    string ParameterSet { get; set; }
    IEnumerable<ParameterSet> ParameterSets { get; }
}
