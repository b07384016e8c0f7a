/*
 * Tree node for one favorite command. It can build a runbook activity for that command, add it to
 * the active runbook at an optional drop position, or remove the command from the favorites. The
 * module name and command name select, through the discovered modules, whether the activity is a
 * command activity or a smart activity.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Services;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class FavoriteActivityViewModel: ResourceViewModel, IRunbookActivityFactory
{
    private readonly IDiscoveryService _discoveryService;
    private readonly IDocumentManager _documentManager;

    public FavoriteActivityViewModel(FavoriteActivity favorite,
        IDocumentManager documentManager,
        IDiscoveryService discoveryService,
        IMessageService messageService)
        : base(favorite.CommandName, messageService)
    {
        _documentManager = EnsureArg.IsNotNull(documentManager);
        _discoveryService = EnsureArg.IsNotNull(discoveryService);

        ModuleName = EnsureArg.IsNotNull(favorite).ModuleName;

        // Takes an optional drop position. An exception thrown while creating the activity, such
        // as an unknown module, is shown through MessageService instead of escaping the command.
        AddToRunbook = ReactiveCommand.Create<Point?>(OnAddToRunbook);
        AddToRunbook.ThrownExceptions.Subscribe(MessageService.ShowError);

        RemoveFromFavorites = ReactiveCommand.Create(() =>
        {
            // Favorites are removed by command name.
            discoveryService.Favorites.Remove(Name);
        });
    }

    public string ModuleName { get; }

    public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

    public ICommand RemoveFromFavorites { get; }

    /// <summary>
    /// Throws the module-not-found exception when ModuleName is not among the discovered modules. A
    /// module with no DiscoveryType, or whose DiscoveryType lists the command among its command
    /// activities, yields a CommandActivity, and any other yields a SmartActivity.
    /// </summary>
    public Activity CreateActivity(Point? position = null)
    {
        Optional<Shared.Models.PowerShellModule> module = _discoveryService.Modules.LookupModule(ModuleName);
        var moduleType = module.ValueOrThrow(() => ExceptionFactory.PowerShellModuleNotFoundException(ModuleName)).DiscoveryType;
        // The command name is compared ignoring case.
        if (moduleType is null || moduleType.CommandActivities.Contains(Name, StringComparer.OrdinalIgnoreCase))
        {
            return new CommandActivity(new(ModuleName, Name), null)
            {
                Position = position.HasValue ? new(position.Value.X, position.Value.Y) : default,
            };
        }
        else
        {
            return new SmartActivity(new(ModuleName, Name), null)
            {
                Position = position.HasValue ? new(position.Value.X, position.Value.Y) : default,
            };
        }
    }

    private void OnAddToRunbook(Point? position)
    {
        // Does nothing when the active document is not a runbook.
        if (_documentManager.ActiveDocument is not IRunbookViewModel runbookViewModel)
        {
            return;
        }

        var activity = CreateActivity(position);

        runbookViewModel.AddNewActivity(activity);
    }

    private Exception CreateModuleNotFoundException() => ExceptionFactory.PowerShellModuleNotFoundException(ModuleName);
}
