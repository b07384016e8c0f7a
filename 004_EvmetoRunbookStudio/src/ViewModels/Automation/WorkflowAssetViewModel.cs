/*
 * Toolbox entry that builds new runbook activities from a supplied factory. CreateActivity calls
 * the factory and sets the activity's position from an optional point, and the AddToRunbook
 * command uses it to hand the new activity to the toolbox parent.
 */
using System;
using System.Reactive;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class WorkflowAssetViewModel : ResourceViewModel, IRunbookActivityFactory
{
    private readonly Func<Activity> _activityFactory;

    public WorkflowAssetViewModel(string name, ToolboxViewModel parent, Func<Activity> activityFactory, Services.IMessageService messageService) : base(name, messageService)
    {
        _activityFactory = activityFactory;

        AddToRunbook = ReactiveCommand.Create<Point?>(position =>
                                                      {
                                                          Activity activity = CreateActivity(position);
                                                          parent.AddActivityToRunbook(activity, null);
                                                      });
    }

    public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

    public Activity CreateActivity(Point? position = null)
    {
        // The factory is called every time; the factories given by the resources list each build a
        // new activity per call.
        Activity activity = _activityFactory();
        // A point of (120.5, 40) becomes Position(120.5, 40); with no point, the activity gets a
        // default-constructed Position.
        activity.Position = position.HasValue
                                ? new Position(position.Value.X, position.Value.Y)
                                : new Position();
        return activity;
    }
}
