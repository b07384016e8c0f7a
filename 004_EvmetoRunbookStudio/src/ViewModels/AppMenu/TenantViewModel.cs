using System;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

/// <summary>
/// Presents a registered tenant.
/// </summary>
public sealed class TenantViewModel : ReactiveObject
{
    private Guid _directoryId;
    private string _name;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="model"></param>
    public TenantViewModel(Tenant model)
    {
        // The model stays as given. Name and DirectoryId are editable copies, so changing them
        // does not write back to the model.
        Model = EnsureArg.IsNotNull(model, nameof(model));

        _name = model.Name;
        _directoryId = model.TenantId;
    }

    /// <summary>
    /// Gets or sets the directory id.
    /// </summary>
    public Guid DirectoryId
    {
        get => _directoryId;
        set => this.RaiseAndSetIfChanged(ref _directoryId, value);
    }

    /// <summary>
    /// Gets the tenant model.
    /// </summary>
    public Tenant Model { get; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }
}
