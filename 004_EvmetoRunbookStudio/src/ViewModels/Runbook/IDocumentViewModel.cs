/*
 * Contract for an open document in the editor. It combines screen activation, close guarding, a
 * display name, validation and change tracking, and it exposes commands for closing, clipboard
 * work, pan and select modes, zoom and saving.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Reactive;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IDocumentViewModel : IActivate, IDeactivate, IGuardClose, IClose, IHaveDisplayName, IHasValidationResult, IChangeTracking, IDisposable
{
    ReactiveCommand<Unit, Unit> Close { get; }
    ReactiveCommand<Unit, Unit> CloseAll { get; }
    ReactiveCommand<Unit, Unit> CloseAllButThis { get; }
    ReactiveCommand<Unit, Unit> Copy { get; }
    ReactiveCommand<Unit, Unit> CopyFilePathToClipboard { get; }
    ReactiveCommand<Unit, Unit> Cut { get; }
    ReactiveCommand<Unit, Unit> Delete { get; }
    IDocumentManager? DocumentManager { get; set; }
    ReactiveCommand<Unit, Unit> EnablePanMode { get; }
    ReactiveCommand<Unit, Unit> EnableSelectMode { get; }
    string? FilePath { get; set; }
    ReactiveCommand<Unit, Unit> OpenFolderLocation { get; }
    ReactiveCommand<Unit, Unit> Paste { get; }
    /// <summary>
    /// Save and SaveAs yield a bool rather than Unit, so each save returns a result to its caller.
    /// </summary>
    ReactiveCommand<Unit, bool> Save { get; }
    ReactiveCommand<Unit, bool> SaveAs { get; }
    ReactiveCommand<Unit, Unit> ScaleToFit { get; }
    ReactiveCommand<Unit, Unit> SelectAll { get; }
    ReactiveCommand<Unit, Unit> Zoom100 { get; }
    ReactiveCommand<Unit, Unit> ZoomIn { get; }
    double ZoomLevel { get; set; }
    ReactiveCommand<Unit, Unit> ZoomOut { get; }
    /// <summary>
    /// isChanged defaults to true, so a call with no argument marks the document as changed;
    /// passing false clears the mark.
    /// </summary>
    void MarkChanged(bool isChanged = true);
    Task ReloadAsync();
}
