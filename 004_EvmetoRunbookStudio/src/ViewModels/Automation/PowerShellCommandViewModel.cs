/*
 * Represents one command of a PowerShell module in the resource tree and turns it into a runbook
 * activity. The command can be added to favorites or dropped onto the active runbook document,
 * where CreateActivity picks a smart activity or a plain command activity from the module's
 * discovery data.
 */
using System;
using System.Reactive;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class PowerShellCommandViewModel : ResourceViewModel, IRunbookActivityFactory
{
    public PowerShellCommandViewModel(PowerShellModule module, string commandName, IDocumentManager documentManager, IDiscoveryService discoveryService, IMessageService messageService) : base(commandName, messageService) 
    {
        EnsureArg.IsNotNull(module, nameof(module));
        Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        Ensure.Any.IsNotNull(documentManager, nameof(documentManager));

        ModuleName = module.Name;
        // True only when the module has discovery data that does not list this command; a null
        // DiscoveryType or a listed command both give false.
        IsDiscoverable = module.DiscoveryType?.CommandActivities.Contains(commandName) == false;

        AddToFavorites = ReactiveCommand.Create(() => discoveryService.Favorites.Add(ModuleName, commandName));

        AddToRunbook = ReactiveCommand.Create<Point?>(position =>
        {
            // Does nothing when the active document is not a runbook, so the command can run with
            // any document active.
            if (documentManager.ActiveDocument is not IRunbookViewModel runbookView) return;

            var activity = CreateActivity(position);
            runbookView.AddNewActivity(activity);
        });

        AddToRunbook.ThrownExceptions.Subscribe(messageService.ShowError);
    }

    public ReactiveCommand<Unit, Unit> AddToFavorites { get; }
    public bool IsDiscoverable { get; set; }
    public string ModuleName { get; }
    public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

    public Activity CreateActivity(Point? position = null)
    {
        // Without a drop position, smart activities start at (100, 100) while command activities
        // use a default Position.
        if (IsDiscoverable)
        {
            return new SmartActivity(new SmartActivityType(ModuleName, Name))
            {
                Position = position == null ? new Position(100, 100) : new Position(position.Value.X, position.Value.Y)
            };
        }

        return new CommandActivity(new CommandActivityType(ModuleName, Name))
        {
            Position = position.HasValue ? new Position(position.Value.X, position.Value.Y) : new Position()
        };
    }
}
