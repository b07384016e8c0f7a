/*
 * Adds looping to an activity: an on/off flag, an exit condition and a loop delay.
 */
#nullable enable
using System;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ILoopableActivityViewModel : IActivityViewModel
{
    ConditionalExpression ExitCondition { get; set; }
    bool IsLoopEnabled { get; set; }
    TimeSpan LoopDelay { get; set; }
}
