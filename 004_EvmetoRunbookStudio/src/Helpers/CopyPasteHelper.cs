/*
 * Holds a set of copied runbook activities and links, and pastes fresh clones of them into a
 * runbook. Copy only replaces the held set. Each Paste first checks the links, then clones the
 * activities with new ids, unique names and positions shifted to the view's drop point, and then
 * clones the links onto the new ids. While activities are cloned, two maps record source id to
 * clone id and source name to clone name; every paste clears them first, and the later steps read
 * them. After the links exist, each pasted parameter that reads activity output or a runbook
 * parameter is kept only if its source can still be reached in the destination.
 */
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Evmeto.RunbookStudio.Helpers;

public sealed class CopyPasteHelper : ReactiveObject, IDisposable
{
    public CopyPasteHelper()
    {
        // Elements is a read-only observable view over _elements, so subscribers see each Copy as
        // a clear followed by an add.
        Elements = _elements.AsObservableList();
    }

    private readonly Dictionary<string, string> _activityMap = [];
    private readonly Dictionary<string, string> _nameMap = [];
    private readonly SourceList<RunbookElement> _elements = new();

    public IObservableList<RunbookElement> Elements { get; }

    public void Dispose()
    {
        _elements.Dispose();
    }

    public void Copy(params RunbookElement[] runbookElements) => Copy((IEnumerable<RunbookElement>)runbookElements);

    public void Copy(IEnumerable<RunbookElement> runbookElements)
    {
        // The held set is replaced, not extended. Nothing is cloned here; clones are made on every
        // Paste, so one Copy can be pasted many times.
        _elements.Clear();
        _elements.AddRange(runbookElements);
    }

    public IEnumerable<RunbookElement> Paste(IGraphicalRunbook runbook, IGraphicalRunbookView view)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));
        Ensure.Any.IsNotNull(view, nameof(view));

        // Maps from an earlier paste are dropped, so ids and names map only to this paste's
        // clones.
        _activityMap.Clear();
        _nameMap.Clear();

        // A copied link must have both ends among the copied activities. This is checked before
        // anything is added, so a failed paste leaves the runbook as it was.
        var copiedIds = _elements.Items.OfType<Activity>().Select(x => x.Id).ToList();
        foreach (var link in _elements.Items.OfType<ActivityLink>())
        {
            if (!copiedIds.Contains(link.ParentActivity))
            {
                throw new RunbookStudioException("Paste failed. Parent activity not found.");
            }

            if (!copiedIds.Contains(link.ChildActivity))
            {
                throw new RunbookStudioException("Paste failed. Child activity not found.");
            }
        }

        // ToList runs the lazy iterator now. The activity maps are filled only while it runs, and
        // both the renaming and the link cloning read them.
        var activities = PasteActivitiesTo(runbook, view).ToList();
        RenameDataSources(activities);
        var links = PasteLinksTo(runbook).ToList();
        // This runs after the links are added, so the ancestor checks in UpdateDataSource see the
        // pasted links.
        UpdateActivities(runbook, activities);

        // The result lists the pasted activities first, then the pasted links.
        return activities.Cast<RunbookElement>().Concat(links);
    }

    private IEnumerable<Activity> PasteActivitiesTo(IGraphicalRunbook destination, IGraphicalRunbookView view)
    {
        var source = _elements.Items.OfType<Activity>().ToList();
        // The smallest X and Y across the copied activities form the group's top-left corner. Min
        // throws InvalidOperationException if the held set has no activities.
        var minX = source.Min(activity => activity.Position.X);
        var minY = source.Min(activity => activity.Position.Y);
        var dropPoint = view.GetDropPosition();

        foreach (var activity in source)
        {
            var clone = (Activity)activity.Copy();
            clone.Id = Guid.NewGuid().ToString();
            // Names are checked against the destination as it grows, because each clone is added
            // before the next name is chosen.
            clone.Name = SelectUniqueName(destination, activity.Name);

            // Each clone keeps its offset from the corner. With the corner at (100, 50), the drop
            // point at (300, 200) and an activity at (140, 90), the clone lands at (340, 240).
            var x = dropPoint.X + clone.Position.X - minX;
            var y = dropPoint.Y + clone.Position.Y - minY;
            clone.Position = new Position(x, y);

            // Keyed by the source id, so each pasted link is pointed at the clones of its ends.
            _activityMap[activity.Id] = clone.Id;
            // If two copied activities share a name, the mapping for the later one wins.
            _nameMap[activity.Name] = clone.Name;
            destination.AddOrUpdate(clone);

            yield return clone;
        }
    }

    private IEnumerable<ActivityLink> PasteLinksTo(IGraphicalRunbook destination)
    {
        foreach (var link in _elements.Items.OfType<ActivityLink>())
        {
            yield return PasteLinkTo(destination, link);
        }
    }

    private ActivityLink PasteLinkTo(IGraphicalRunbook destination, ActivityLink link)
    {
        // The map lookups cannot miss, because Paste already checked that both ends of every link
        // are among the copied activity ids.
        var clone = new ActivityLink(link) { Id = Guid.NewGuid().ToString(), ParentActivity = _activityMap[link.ParentActivity], ChildActivity = _activityMap[link.ChildActivity] };
        destination.AddOrUpdate(clone);
        return clone;
    }

    /// <summary>
    /// Tries the name as it is, then "name (1)", "name (2)" and so on, always appending to the
    /// original name. With "Start" and "Start (1)" present it returns "Start (2)". The comparison
    /// ignores case under the current culture.
    /// </summary>
    private static string SelectUniqueName(IGraphicalRunbook runbook, string name)
    {
        var baseName = name;
        var postfix = 1;

        while (runbook.Activities.Any(x => name.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase)))
        {
            name = $"{baseName} ({postfix})";
            postfix++;
        }

        return name;
    }

    private void RenameDataSources(IEnumerable<Activity> activities)
    {
        foreach (var activity in activities.OfType<ParameterizedActivity>())
        {
            // Iterates a snapshot, so replacing entries doesn't change the collection being
            // enumerated.
            foreach (var parameter in activity.Parameters.ToList())
            {
                // Only output sources that name an activity from this paste are pointed at that
                // activity's clone name. Others are left for UpdateActivities to judge.
                if (parameter.Value is ActivityOutputDataSource dataSource && dataSource.ActivityName != null && _nameMap.TryGetValue(dataSource.ActivityName, out var name))
                {
                    // The data source is copied before it is renamed, so the existing source
                    // object is not changed.
                    var copy = (ActivityOutputDataSource)dataSource.Copy();
                    copy.ActivityName = name;
                    activity.Parameters[parameter.Key] = copy;
                }
            }
        }
    }

    private static void UpdateActivities(IGraphicalRunbook destination, IEnumerable<Activity> activities)
    {
        foreach (var activity in activities.OfType<ParameterizedActivity>())
        {
            UpdateActivityParameters(destination, activity);
        }
    }

    private static void UpdateDataSource(IGraphicalRunbook destination, ParameterizedActivity activity, string key, ActivityOutputDataSource dataSource)
    {
        // Output is kept only when the named activity is an ancestor of this activity in the
        // destination, matched by exact ordinal name. Otherwise the parameter is reset to a new,
        // empty output source.
        if (destination.FindAncestors(activity).Any(x => x.Name.Equals(dataSource.ActivityName, StringComparison.Ordinal)))
        {
            activity.Parameters[key] = dataSource.Copy();
        }
        else
        {
            activity.Parameters[key] = new ActivityOutputDataSource();
        }
    }

    private static void UpdateDataSource(IGraphicalRunbook destination, ParameterizedActivity activity, string key, RunbookParameterDataSource dataSource)
    {
        // A runbook-parameter source is kept only if the destination defines a parameter with
        // exactly that name. Otherwise it becomes a new source built from string.Empty.
        if (destination.Parameters.Any(x => x.Name.Equals(dataSource.ParameterName, StringComparison.Ordinal)))
        {
            activity.Parameters[key] = dataSource.Copy();
        }
        else
        {
            activity.Parameters[key] = new RunbookParameterDataSource(string.Empty);
        }
    }

    private static void UpdateActivityParameters(IGraphicalRunbook destination, ParameterizedActivity activity)
    {
        foreach (var parameter in activity.Parameters.ToList())
        {
            // The runtime type of each value picks the matching UpdateDataSource overload, and
            // every kept source is replaced by a copy of itself.
            switch (parameter.Value)
            {
                case ActivityOutputDataSource dataSource:
                    UpdateDataSource(destination, activity, parameter.Key, dataSource);
                    break;
                case RunbookParameterDataSource dataSource:
                    UpdateDataSource(destination, activity, parameter.Key, dataSource);
                    break;
                default:
                    // Ignore other data source types
                    break;
            }
        }
    }
}
