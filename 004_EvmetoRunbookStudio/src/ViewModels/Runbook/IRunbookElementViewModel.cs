/*
 * Base contract for anything placed on a graphical runbook: its identity, label, description,
 * enabled and validity state, stroke color and owning runbook, along with Refresh and Remove
 * commands and a task screen.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Media;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IRunbookElementViewModel : IChangeTracking, IHasValidationResult, IHasTaskScreen, IDisposable, IReactiveObject
{
    string? Description { get; set; }
    string Id { get; }
    bool IsEnabled { get; set; }
    bool IsExceptionHandlingSupported { get; }
    bool IsLoaded { get; set; }
    bool IsValid { get; }
    string? Label { get; set; }
    RunbookElement Model { get; }
    ReactiveCommand<Unit, Unit> Refresh { get; }
    ReactiveCommand<Unit, Unit> Remove { get; }
    IGraphicalRunbookViewModel Runbook { get; }
    Color? StrokeColor { get; set; }
    /// <summary>
    /// ActivityNameChanged and RunbookParameterNameChanged receive the old and new names of a
    /// renamed activity or runbook parameter; only the parameter hook requires a non-null old name.
    /// </summary>
    void ActivityNameChanged(string? oldName, string? newName);
    IRunbookStudioScreen CreateTaskScreen();
    Task<Unit> DoRefresh();
    void MarkChanged(bool isChanged = true);
    void RunbookParameterNameChanged(string oldName, string? newName);
}
