/*
 * Declares what an activity on a graphical runbook exposes: its Activity model, its name, flags
 * for checkpoints and for turning exceptions into errors, and its place and size on the canvas.
 * Beyond its links, it can report its parents, children, ancestors, siblings and outputs. Position
 * can be set directly, while MoveTo and Offset take x and y as separate values.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IActivityViewModel : IRunbookElementViewModel
{
    IEnumerable<IActivityViewModel> Children { get; } 
    bool ExceptionsToErrors { get; set; }
    bool IsCheckpoint { get; set; }
    /// <summary>
    /// IsRoot has no setter, so whether an activity is a root can only be read through this
    /// interface.
    /// </summary>
    bool IsRoot { get; }
    Activity Model { get; }
    string Name { get; }
    IEnumerable<IActivityViewModel> Parents { get; }
    Point Position { get; set; }
    Size Size { get; }
    
    void AddToFavorites();
    LinkType GetDefaultLinkType();
    IEnumerable<IActivityLinkViewModel> GetIncomingLinks();
    IEnumerable<IActivityLinkViewModel> GetOutoingLinks(string? connectionPoint = null);
    bool HasPipelineFrom(IActivityViewModel ancestor);
    IEnumerable<IActivityViewModel> GetAncestors();
    IEnumerable<SmartOutput> ListOutputs();
    void MoveTo(double x, double y);
    void Offset(double offsetX, double offsetY);
    IEnumerable<IActivityViewModel> GetSiblings();
}
