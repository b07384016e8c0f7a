/*
 * Repositions activity view models on a runbook canvas by rewriting their Position. The Align
 * methods line a selection up on a shared edge, centre or middle, and the Distribute methods space
 * the selection out along one axis. The AutoAlign overloads snap a linked child activity onto its
 * parent when the two are nearly in line. AutoAlign works link by link: the activity and
 * whole-runbook overloads only feed the relevant links into the link overload, which uses
 * GetHorizontalCenter for its centre measure.
 */
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using MoreLinq;

namespace Evmeto.RunbookStudio.Helpers;

internal static class ArrangementHelper
{
    /// <summary>
    /// Right, Top and Bottom, together with the private Left, are the anchor names that AutoAlign
    /// compares ordinally against a link's ParentActivityPoint.
    /// </summary>
    public const string Right = "Right";
    public const string Top = "Top";
    public const string Bottom = "Bottom";
    public const double DistributeSpacing = 100;
    private const string Left = "Left";
    /// <summary>
    /// This is the largest gap, in canvas units, at which AutoAlign still snaps a child onto its
    /// parent; a gap of exactly 75 is left alone.
    /// </summary>
    private const double AutoAlignThreshold = 75;

    public static void AlignBottom(ICollection<IActivityViewModel> activities)
    {
        EnsureArg.IsNotNull(activities);

        // With fewer than two activities there is nothing to align against, and this guard also
        // keeps Max from throwing on an empty collection.
        if (activities.Count < 2)
        {
            return;
        }

        // This finds the lowest bottom edge, and each activity is then moved so its own bottom
        // sits there; for example, a maximum of 300 and a height of 50 give Y = 250.
        var maxValue = activities.Max(x => x.Position.Y + x.Size.Height);

        foreach (var activity in activities)
        {
            activity.Position = new Point(activity.Position.X, maxValue - activity.Size.Height);
        }
    }

    public static void AlignCenter(ICollection<IActivityViewModel> activities)
    {
        EnsureArg.IsNotNull(activities);

        if (activities.Count < 2)
        {
            return;
        }

        // The centre line comes from the topmost activity rather than from an average, so that
        // activity keeps its X and the others are centred on it.
        var topActivity = activities.MinItem(x => x.Position.Y);
        var midPoint = topActivity.Position.X + (topActivity.Size.Width / 2);

        foreach (var activity in activities)
        {
            activity.Position = new Point(midPoint - (activity.Size.Width / 2), activity.Position.Y);
        }
    }

    public static void AlignLeft(ICollection<IActivityViewModel> activities)
    {
        EnsureArg.IsNotNull(activities);

        if (activities.Count < 2)
        {
            return;
        }

        var minValue = activities.Min(x => x.Position.X);

        foreach (var activity in activities)
        {
            activity.Position = new Point(minValue, activity.Position.Y);
        }
    }

    public static void AlignMiddle(ICollection<IActivityViewModel> activities)
    {
        EnsureArg.IsNotNull(activities);

        if (activities.Count < 2)
        {
            return;
        }

        // For example, middles at 100 and 200 average to 150, so an activity 40 high gets Y = 130.
        var averageMiddle = activities.Average(x => x.Position.Y + (x.Size.Height / 2));

        foreach (var activity in activities)
        {
            activity.Position = new Point(activity.Position.X, averageMiddle - (activity.Size.Height / 2));
        }
    }

    public static void AlignRight(ICollection<IActivityViewModel> activities)
    {
        EnsureArg.IsNotNull(activities);

        if (activities.Count < 2)
        {
            return;
        }

        var maxValue = activities.Max(x => x.Position.X + x.Size.Width);

        foreach (var activity in activities)
        {
            activity.Position = new Point(maxValue - activity.Size.Width, activity.Position.Y);
        }
    }

    public static void AlignTop(ICollection<IActivityViewModel> activities)
    {
        EnsureArg.IsNotNull(activities);

        if (activities.Count < 2)
        {
            return;
        }

        var minValue = activities.Min(x => x.Position.Y);

        activities.ForEach(x => x.Position = new Point(x.Position.X, minValue));
    }

    public static void AutoAlign(IActivityViewModel activity)
    {
        // Incoming and outgoing links are both gathered, so this activity moves onto its parents
        // and its children move onto it.
        List<IActivityLinkViewModel> links = [];
        links.AddRange(activity.GetIncomingLinks());
        links.AddRange(activity.GetOutoingLinks());

        foreach (var link in links)
        {
            AutoAlign(link);
        }
    }

    public static void AutoAlign(IActivityLinkViewModel link)
    {
        Ensure.Any.IsNotNull(link, nameof(link));

        var parentActivity = link.GetParent();
        var childActivity = link.GetChild();
        // A link that is missing either end is skipped.
        if (parentActivity is null || childActivity is null)
        {
            return;
        }

        var y = childActivity.Position.Y;
        // For side anchors, the child's top edge snaps to the parent's when they are within the
        // threshold; for example, parent Y 100 and child Y 140 give child Y 100.
        if (Right.Equals(link.ParentActivityPoint, StringComparison.Ordinal) ||
            Left.Equals(link.ParentActivityPoint, StringComparison.Ordinal))
        {
            if (Math.Abs(parentActivity.Position.Y - childActivity.Position.Y) < AutoAlignThreshold)
            {
                y = parentActivity.Position.Y;
            }
        }

        var x = childActivity.Position.X;
        // For top or bottom anchors, the child is shifted so its horizontal centre matches the
        // parent's; for example, a parent centre of 200 and a child width of 60 give X = 170.
        if (Bottom.Equals(link.ParentActivityPoint, StringComparison.Ordinal) ||
            Top.Equals(link.ParentActivityPoint, StringComparison.Ordinal))
        {
            var parentCenter = GetHorizontalCenter(parentActivity);
            var childCenter = GetHorizontalCenter(childActivity);

            if (Math.Abs(parentCenter - childCenter) < AutoAlignThreshold)
            {
                x = parentCenter - (childActivity.Size.Width / 2);
            }
        }

        // Position is written once, so an axis that the anchor does not match keeps its old value.
        childActivity.Position = new Point(x, y);
    }

    public static void AutoAlign(IGraphicalRunbookViewModel runbook)
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        // Three passes let a child that was moved by one link pull its own children along on a
        // later pass, even when their link came earlier in the list.
        for (var i = 0; i < 3; i++)
        {
            runbook.Links.ForEach(AutoAlign);
        }
    }

    public static void DistributeHorizontally(ICollection<IActivityViewModel> activities)
    {
        Ensure.Any.IsNotNull(activities, nameof(activities));

        if (activities.Count < 2)
        {
            return;
        }

        // Sorting by X keeps the left-to-right order: the leftmost activity stays where it is and
        // the rest are laid out after it.
        var orderedActivities = activities.OrderBy(x => x.Position.X).ToList();

        var previous = orderedActivities.First();
        // For example, a first activity at X 0 that is 50 wide puts the next at 150, and if that
        // one is 80 wide, the one after it lands at 330.
        var xpos = previous.Position.X + previous.Size.Width + DistributeSpacing;

        foreach (var next in orderedActivities.Skip(1))
        {
            next.MoveTo(xpos, next.Position.Y);
            xpos = xpos + next.Size.Width + DistributeSpacing;
        }
    }

    public static void DistributeVertically(ICollection<IActivityViewModel> activities)
    {
        Ensure.Any.IsNotNull(activities, nameof(activities));

        if (activities.Count < 2)
        {
            return;
        }

        // This is the same layout as DistributeHorizontally, applied on the Y axis with heights
        // instead of widths.
        var orderedActivities = activities.OrderBy(x => x.Position.Y).ToList();

        var previous = orderedActivities.First();
        var ypos = previous.Position.Y + previous.Size.Height + DistributeSpacing;

        foreach (var next in orderedActivities.Skip(1))
        {
            next.MoveTo(next.Position.X, ypos);
            ypos = ypos + next.Size.Height + DistributeSpacing;
        }
    }

    public static double GetHorizontalCenter(IActivityViewModel activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));

        return activity.Position.X + (activity.Size.Width / 2);
    }

    public static double GetVerticalMiddle(IActivityViewModel activity)
    {
        EnsureArg.IsNotNull(activity, nameof(activity));

        return activity.Position.Y + (activity.Size.Height / 2);
    }
}
