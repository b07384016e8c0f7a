/*
 * Contract for the view model behind a graphical runbook. Activities and links are held as
 * read-only observable collections, while all elements, outputs and parameters are held as caches
 * keyed by string, alongside the current selection. Around these it offers graph queries, adding,
 * updating and removing of links, parameters and outputs, and hooks that update data sources when
 * an activity output or runbook parameter is renamed.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DynamicData;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IGraphicalRunbookViewModel : IRunbookViewModel
{
    IRunbookElementViewModel? ActiveElement { get; }
    ReadOnlyObservableCollection<IActivityViewModel> Activities { get; }
    /// <summary>
    /// Elements is a cache keyed by string, so each key maps to at most one element.
    /// </summary>
    IObservableCache<IRunbookElementViewModel, string> Elements { get; }
    ReadOnlyObservableCollection<IActivityLinkViewModel> Links { get; }
    IObservableCache<RunbookOutput, string> OutputTypes { get; }
    IObservableCache<RunbookParameter, string> Parameters { get; }
    IGraphicalRunbook Runbook { get; }
    /// <summary>
    /// SelectedElements is a plain object array and may be null.
    /// </summary>
    object[]? SelectedElements { get; set; }
    bool IsEnableAllowed { get; }
    bool IsPasteAllowed { get; }

    void AddOrUpdate(ActivityLink link);
    void AddOrUpdate(RunbookParameter parameter);
    void AddOrUpdate(RunbookOutput output);
    void CheckForUnsupportedModules();
    void ClearSelection();
    
    void CreateActivityLink(
        IActivityViewModel parentActivity,
        IActivityViewModel childActivity,
        string? parentActivityPoint,
        string? childActivityPoint);
    
    /// <summary>
    /// Most lookups take nullable input and return a nullable result, so callers must handle null
    /// on both sides.
    /// </summary>
    IActivityViewModel? FindActivityByLabel(string? label);
    IActivityViewModel? GetActivity(string? id);
    IEnumerable<IActivityViewModel>? GetAncestors(IActivityViewModel activity);
    IEnumerable<IActivityViewModel>? GetBottomChildren(IActivityViewModel activity);
    IEnumerable<IActivityViewModel>? GetChildren(IActivityViewModel activity);
    IEnumerable<IActivityViewModel>? GetDescendants(IActivityViewModel activity);
    Uri? GetIconUrl(IActivityViewModel activity);
    IEnumerable<IActivityLinkViewModel>? GetIncomingLinks(IActivityViewModel activity);
    IEnumerable<IActivityViewModel>? GetLeafActivities();
    IActivityLinkViewModel? GetLink(string? id);
    IEnumerable<IActivityLinkViewModel>? GetLinks(IActivityViewModel activity);
    /// <summary>
    /// Unlike the other link queries, GetOutgoingLinks returns a non-nullable sequence; its
    /// connection point is optional.
    /// </summary>
    IEnumerable<IActivityLinkViewModel> GetOutgoingLinks(IActivityViewModel activity, string? connectionPoint = null);
    IEnumerable<IActivityViewModel>? GetParents(IActivityViewModel activity);
    IEnumerable<IActivityViewModel>? GetRootActivities();
    IEnumerable<IActivityViewModel>? GetSiblings(IActivityViewModel activity);
    Size GetSize(IActivityViewModel activity);
    bool HasPipelineFrom(IActivityViewModel ancestor, IActivityViewModel descendant);
    bool IsErrorHandler(IActivityViewModel activity);
    bool IsRootActivity(Activity activity);
    bool IsValidLink(IActivityLinkViewModel link);
    /// <summary>
    /// Remove is overloaded by argument type, and only the IRunbookElementViewModel overload
    /// returns a bool.
    /// </summary>
    void Remove(IActivityViewModel activity);
    bool Remove(IRunbookElementViewModel element);
    void Remove(IEnumerable<IRunbookElementViewModel> elements);
    void Remove(IActivityLinkViewModel link);
    void Remove(RunbookParameter parameter);
    void Remove(RunbookOutput output);
    void SelectElements(params IRunbookElementViewModel[] elements);
    /// <summary>
    /// Both the old and the new name are nullable here, so renaming from no name or to no name is a
    /// valid call.
    /// </summary>
    void UpdateActivityOutputDataSources(string? oldName, string? newName);
    /// <summary>
    /// Takes the Infragistics context menu, which may be null.
    /// </summary>
    void UpdateContextMenu(XamContextMenu? contextMenu);
    void UpdateRunbookParameterDataSources(string? oldName, string? newName);
}
