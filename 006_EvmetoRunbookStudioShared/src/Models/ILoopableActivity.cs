/*
 * Loop settings made up of an exit ConditionalExpression and a TimeSpan delay, both settable.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface ILoopableActivity
    {
        ConditionalExpression LoopExitCondition { get; set; }

        TimeSpan LoopDelay { get; set; }
    }
}
