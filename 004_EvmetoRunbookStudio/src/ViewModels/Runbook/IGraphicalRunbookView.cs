#nullable enable
using System.Windows;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// The graphical runbook view is the container for the actual runbook graphical display elements.
/// This interface defines the stuff we need to do things on the view side that require UI access,
/// like getting the mouse coordinates for pasting stuff.
/// </summary>
public interface IGraphicalRunbookView
{
    /// <summary>
    /// Asks the view for the point on the canvas where pasted or dropped elements go.
    /// </summary>
    Point GetDropPosition();

    /// <summary>
    /// Size is measured by the view, because only the rendered element knows its size.
    /// </summary>
    Size GetSize(IActivityViewModel activityViewModel);

    void ScaleToFit();

    Rect WindowRect { get; }
}
