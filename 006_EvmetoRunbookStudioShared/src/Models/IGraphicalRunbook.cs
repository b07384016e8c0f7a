using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Runbook held as a graph of activities joined by links.
    /// </summary>
    public interface IGraphicalRunbook : IRunbook
    {
        IEnumerable<Activity> Activities { get; }
        IEnumerable<ActivityLink> Links { get; }
        IEnumerable<RunbookOutput> OutputTypes { get; }
        IEnumerable<RunbookParameter> Parameters { get; }
        /// <summary>
        /// Double, so versions such as 1.1 can be stored.
        /// </summary>
        double SchemaVersion { get; }

        /// <summary>
        /// Runs the visitor over the activities of this runbook.
        /// </summary>
        void Accept(IActivityVisitor visitor);

        /// <summary>
        /// Adds the item, or replaces the existing one it matches.
        /// </summary>
        void AddOrUpdate(Activity activity);
        void AddOrUpdate(ActivityLink link);
        void AddOrUpdate(RunbookOutput value);
        void AddOrUpdate(RunbookParameter parameter);

        /// <summary>
        /// Every path of links from ancestor down to descendant.
        /// </summary>
        IEnumerable<RunbookPath> FindAllPaths(Activity ancestor, Activity descendant);
        IEnumerable<Activity> FindAncestors(Activity activity);
        IEnumerable<Activity> FindDescendants(Activity activity);
        /// <summary>
        /// Lookups by id or name; the not-found result depends on the implementation.
        /// </summary>
        Activity GetActivity(string id);
        RunbookParameter GetParameter(string name);

        /// <summary>
        /// Get all links that come in and go out of an activity
        /// </summary>
        /// <param name="activity">Activity</param>
        /// <returns>All links</returns>
        IEnumerable<ActivityLink> GetAllLinks(Activity activity);

        /// <summary>
        /// Get all child activities of an element
        /// </summary>
        /// <param name="parent">Activity</param>
        /// <returns>Activities</returns>
        IEnumerable<Activity> GetChildren(Activity parent);

        /// <summary>
        /// Get all links that come into an element
        /// </summary>
        /// <param name="activity">Activity</param>
        /// <returns>Links that branch into activity</returns>
        IEnumerable<ActivityLink> GetIncomingLinks(Activity activity);

        /// <summary>
        /// Get all activities that don't have outgoing links
        /// </summary>
        /// <returns>Activities with no outgoing links</returns>
        IEnumerable<Activity> GetLeafActivities();

        /// <summary>
        /// Get links between two activities
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="child">Child</param>
        /// <returns>Link between activities</returns>
        ActivityLink GetLink(Activity parent, Activity child);

        /// <summary>
        /// Get a link by its ID
        /// </summary>
        /// <param name="parentId">Start activity ID</param>
        /// <param name="childId">End activity ID</param>
        /// <returns>Activity link</returns>
        ActivityLink GetLink(string parentId, string childId);

        /// <summary>
        /// Get all links that go out of an element
        /// </summary>
        /// <param name="activity">Activity</param>
        /// <returns>Links that branch out from activity</returns>
        IEnumerable<ActivityLink> GetOutgoingLinks(Activity activity);

        /// <summary>
        /// Get all activities that flow into this activity
        /// </summary>
        /// <param name="child">Activity</param>
        /// <returns>Parent activities</returns>
        IEnumerable<Activity> GetParents(Activity child);

        /// <summary>
        /// Get activities that don't have any activities flowing into them
        /// </summary>
        /// <returns>Root activities</returns>
        /// <remarks>Computationally expensive</remarks>
        IEnumerable<Activity> GetRootActivities();

        /// <summary>
        /// Check if graph is going to cause an infinite loop
        /// </summary>
        /// <returns>Cyclical</returns>
        bool IsCyclical();

        /// <summary>
        /// Check if an activity is the target of an error handling command
        /// </summary>
        /// <param name="activity">Activity</param>
        /// <returns>Activity is the target of an error handling command</returns>
        bool IsErrorHandler(Activity activity);

        /// <summary>
        /// Check wheter one activity flows into another
        /// </summary>
        /// <param name="ancestor">Ancestor activity</param>
        /// <param name="descendant">Descendant activity</param>
        /// <returns>Ancestor flows into descendant</returns>
        bool HasPiplelineFrom(Activity ancestor, Activity descendant);

        /// <summary>
        /// Check if an activity is a root activity
        /// </summary>
        /// <param name="activity">Activity object</param>
        /// <returns>Activity is a root activity</returns>
        bool IsRootActivity(Activity activity);

        /// <summary>
        /// Check whether one activity comes after another
        /// </summary>
        /// <param name="ancestor">Ancestor activity</param>
        /// <param name="descendant">Descendant activity</param>
        /// <returns>Ancestor precedes descendant</returns>
        bool HasSequenceFrom(Activity ancestor, Activity descendant);

        /// <summary>
        /// Check a link is part of the runbook
        /// </summary>
        /// <param name="link">Activity link</param>
        /// <returns>Link is part of runbook</returns>
        bool IsValidLink(ActivityLink link);

        /// <summary>
        /// Removing an activity is separate from removing links, so callers must keep links
        /// consistent.
        /// </summary>
        void Remove(ActivityLink link);
        void RemoveActivity(Activity activity);
        void RemoveOutput(RunbookOutput output);
        void RemoveParameter(RunbookParameter parameter);
        /// <summary>
        /// Lookup by display name rather than id.
        /// </summary>
        Activity FindActivityByName(string name);
    }
}
