using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Ordered collection of activities
    /// </summary>
    public sealed class RunbookPath
    {
        /// <summary>
        /// Activities and links stay in step: each added activity after the first adds exactly one
        /// link, so links always number one fewer than activities.
        /// </summary>
        private readonly IGraphicalRunbook _runbook;
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly List<ActivityLink> _links = new List<ActivityLink>();

        /// <summary>
        /// Shallow copy: the lists are new but hold the same Activity and ActivityLink objects, so
        /// adding to the copy leaves the original path unchanged.
        /// </summary>
        public RunbookPath(RunbookPath other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            _runbook = other._runbook;
            _activities.AddRange(other._activities);
            _links.AddRange(other._links);
        }

        public RunbookPath(IGraphicalRunbook runbook)
        {
            // The runbook is required because Add asks it for the link between consecutive
            // activities.
            _runbook = runbook ?? throw new ArgumentNullException(nameof(runbook));
        }

        /// <summary>
        /// The activities in the path
        /// </summary>
        public IEnumerable<Activity> Activities => _activities;

        /// <summary>
        /// Count
        /// </summary>
        public int Count => _activities.Count;

        /// <summary>
        /// True if the path is a pipeline, false if a sequence or single activity
        /// </summary>
        public bool IsPipeline => _links.All(x => x.LinkType == LinkType.Pipeline);

        /// <summary>
        /// True if the path is a sequence, false if a pipeline or single activity
        /// </summary>
        public bool IsSequence => _links.Any(x => x.LinkType == LinkType.Sequence);

        /// <summary>
        /// The last activity in the path, e.g. the latest link you added
        /// </summary>
        public Activity Last => !_activities.Any() ? null : _activities.Last();

        /// <summary>
        /// Adds an activity to the end of the path
        /// </summary>
        /// <param name="activity">Activity to add</param>
        public void Add(Activity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            // Read before adding, otherwise Last would be the new activity itself.
            var previousActivity = Last;

            _activities.Add(activity);
            // The first activity has nothing to link from.
            if (previousActivity == null)
            {
                return;
            }

            // Whatever GetLink returns for the pair is stored as is; IsPipeline and IsSequence
            // then read LinkType from it.
            var link = _runbook.GetLink(previousActivity, activity);
            _links.Add(link);
        }

        /// <summary>
        /// Determines whether a path contains a specified activity
        /// </summary>
        /// <param name="activity">Activity</param>
        /// <returns>True if the path contains the activity</returns>
        public bool Contains(Activity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            // Matches by Id through Activity.IdComparer, so a copied activity with the same Id
            // counts as contained.
            return _activities.Contains(activity, Activity.IdComparer);
        }

        public override string ToString()
        {
            // Joins activity names, e.g. "A->B->C".
            return string.Join("->", _activities);
        }
    }
}
