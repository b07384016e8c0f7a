/*
 * A condition that holds other conditions, with a depth and a way to remove one member condition.
 */
#nullable enable

using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IConditionGroupViewModel : IConditionViewModel
{
    int Depth { get; }
    
    void RemoveCondition(IGraphicalCondition condition);
}
