/*
 * Common contract for conditions shown in a group: each knows its group, which may be null, its
 * model, its position and whether it is last, and it offers a Remove command along with
 * validation.
 */
#nullable enable

using System;
using System.Reactive;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IConditionViewModel : IReactiveObject, ISupportsValidation, IHasValidationResult, IDisposable
{
    IConditionGroupViewModel? Group { get; }
    bool IsLast { get; set; }
    IGraphicalCondition Model { get; }
    ReactiveCommand<Unit, Unit> Remove { get; }

    int Position { get; set; }
}
