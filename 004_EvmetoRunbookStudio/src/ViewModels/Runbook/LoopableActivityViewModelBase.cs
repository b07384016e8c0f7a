/*
 * Base for activities that can loop: it mirrors the model's loop exit condition and loop delay,
 * and keeps IsLoopEnabled in step with the exit condition. Values are loaded while change
 * notifications are suppressed. Only later changes are written back to the model, so building the
 * view model leaves the model untouched.
 */
using System;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public abstract class LoopableActivityViewModelBase : ActivityViewModelBase, ILoopableActivityViewModel
{
    protected LoopableActivityViewModelBase(IGraphicalRunbookViewModel runbook, LoopableActivity model, IMessageService messageService)
        : base(runbook, model, messageService)
    {
        using (SuppressChangeNotifications())
        {
            // A model without an exit condition gets a new empty one here, which reaches the model
            // only once ExitCondition is next changed.
            ExitCondition = Model.LoopExitCondition ?? new ConditionalExpression();
            IsLoopEnabled = ExitCondition.IsEnabled;
            LoopDelay = Model.LoopDelay;
        }

        this.WhenAnyValue(x => x.ExitCondition).Skip(1).Subscribe(OnExitConditionChanged);
        this.WhenAnyValue(x => x.LoopDelay).Skip(1).BindTo(model, x => x.LoopDelay);
    }

    public new LoopableActivity Model => (LoopableActivity)base.Model;

    public ConditionalExpression ExitCondition
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool IsLoopEnabled
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public TimeSpan LoopDelay
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public override void ActivityNameChanged(string oldName, string newName)
    {
        // Renaming an activity rewrites references to it in the exit condition; if the helper
        // returns a different expression, the assignment stores it in the model and updates
        // IsLoopEnabled.
        ExitCondition = ConditionalExpressionHelper.UpdateActivityOutputDataSource(ExitCondition, oldName, newName);
    }

    public override void RunbookParameterNameChanged(string oldName, string newName)
    {
        ExitCondition = ConditionalExpressionHelper.UpdateRunbookParameterDataSource(ExitCondition, oldName, newName);
    }

    private void OnExitConditionChanged(ConditionalExpression? conditionalExpression)
    {
        Model.LoopExitCondition = conditionalExpression;
        IsLoopEnabled = conditionalExpression.IsEnabled;
    }
}
