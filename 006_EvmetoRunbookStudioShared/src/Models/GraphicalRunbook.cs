using System.Collections.Generic;
using System.Linq;

using Evmeto.RunbookStudio.Shared.Extensions;

using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// A runbook defined as a set of activities (nodes) and commands (links), where the activities can be either
    /// other runbooks or PowerShell cmdlets
    /// </summary>
    public sealed class GraphicalRunbook : RunbookBase, IGraphicalRunbook
    {
        /// <summary>
        /// Activities, links, outputs and parameters are each keyed by Id compared
        /// case-insensitively; the AddOrUpdate overloads keep at most one entry per Id.
        /// </summary>
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly List<ActivityLink> _links = new List<ActivityLink>();
        private readonly List<RunbookOutput> _outputTypes = new List<RunbookOutput>();
        private readonly List<RunbookParameter> _parameters = new List<RunbookParameter>();

        /// <summary>
        /// The current schema version
        /// </summary>
        public double SchemaVersion { get; set; } = 1.0;

        /// <summary>
        /// Creates a new graphical runbook
        /// </summary>
        [JsonConstructor]
        public GraphicalRunbook(string id = null)
            : base(id)
        {
            // Every runbook built by this constructor, including one deserialized through it,
            // starts as a graphical PowerShell runbook.
            RunbookType = AutomationRunbookType.GraphPowerShell;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public GraphicalRunbook(GraphicalRunbook other)
            : base(other)
        {
            // Activities are copied deeply through their own Copy overrides, so editing the copy
            // never changes the source runbook's activities.
            _activities.AddRange(other.Activities.Select(x => x.Copy()).Cast<Activity>());
            _links.AddRange(other.Links.Select(x => new ActivityLink(x)));
            _parameters.AddRange(other.Parameters.Select(x => new RunbookParameter(x)));
            _outputTypes.AddRange(other.OutputTypes.Select(x => new RunbookOutput(x)));
        }

        /// <summary>
        /// Visits the runbook with the specified visitor.
        /// </summary>
        public void Accept(IActivityVisitor visitor)
        {
            foreach (Activity activity in Activities)
            {
                activity.Accept(visitor);
            }
        }

        /// <summary>
        /// The set of activities in this runbook
        /// </summary>
        public IEnumerable<Activity> Activities => _activities;

        /// <summary>
        /// Adds the specified activity to this runbook
        /// </summary>
        public void AddOrUpdate(Activity activity)
        {
            if (activity == null)
            {
                throw new System.ArgumentNullException(nameof(activity));
            }

            // The back-reference is set before the lookup, so a replacement activity is owned by
            // this runbook even when it takes over an existing slot.
            activity.Runbook = this;

            int index = _activities.FindIndex(x => x.Id.Equals(activity.Id, System.StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _activities.Add(activity);
            }
            else
            {
                // The old name has to be read before the slot is overwritten, because data sources
                // still refer to activities by name.
                string oldActivityName = _activities[index].Name;
                _activities[index] = activity;
                // Only a replacement can rename an activity, so a fresh add needs no data-source
                // rewrite.
                UpdateActivityOutputDataSources(oldActivityName, activity.Name);
            }
        }

        /// <summary>
        /// Adds the specified link to this runbook, updating any links with the same id
        /// </summary>
        public void AddOrUpdate(ActivityLink link)
        {
            if (link == null)
            {
                throw new System.ArgumentNullException(nameof(link));
            }

            link.Runbook = this;

            int index = _links.FindIndex(x => x.Id.Equals(link.Id, System.StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _links.Add(link);
                return;
            }

            // Replace the existing link in situ to preserve ordering
            _links[index] = link;
            // A replaced link can change which activities are ancestors, so output data sources
            // that no longer point at an ancestor are cleared.
            UpdateActivityOutputDataSources();
        }

        /// <summary>
        /// Adds the specified output, updating any existing outputs with the same id
        /// </summary>
        public void AddOrUpdate(RunbookOutput value)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(nameof(value));
            }

            value.Runbook = this;

            int index = _outputTypes.FindIndex(x => x.Id.Equals(value.Id, System.StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _outputTypes.Add(value);
            }
            else
            {
                _outputTypes[index] = value;
            }
        }

        /// <summary>
        /// Adds the specified parameter, updating any existing parameters with the same id
        /// </summary>
        public void AddOrUpdate(RunbookParameter parameter)
        {
            if (parameter == null)
            {
                throw new System.ArgumentNullException(nameof(parameter));
            }

            parameter.Runbook = this;

            int index = _parameters.FindIndex(x => x.Id.Equals(parameter.Id, System.StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _parameters.Add(parameter);
            }
            else
            {
                // Replace the existing parameter in situ to preserve ordering
                string oldName = _parameters[index].Name;
                _parameters[index] = parameter;

                // Data sources refer to parameters by name, so the rename is carried over to every
                // activity that reads this parameter.
                UpdateRunbookParameterDataSources(oldName, parameter.Name);
            }
        }

        /// <summary>
        /// Gets the activity in the runbook with the specified name. Returns null if the activity is not found.
        /// </summary>
        /// <exception cref="System.ArgumentException"><paramref name="name"/> is <c>null</c> or empty.</exception>
        public Activity FindActivityByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("Value cannot be null or empty.", nameof(name));
            }

            // Names are matched case-sensitively here, while ids elsewhere are matched
            // case-insensitively.
            return Activities.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.Ordinal));
        }

        /// <summary>
        /// Gets all edges between the start and end vertex
        /// </summary>
        public IEnumerable<RunbookPath> FindAllPaths(Activity ancestor, Activity descendant)
        {
            if (ancestor == null)
            {
                throw new System.ArgumentNullException(nameof(ancestor));
            }
            if (descendant == null)
            {
                throw new System.ArgumentNullException(nameof(descendant));
            }

            var comparer = Activity.IdComparer;

            // Breadth-first search, so shorter paths are yielded before longer ones; the method is
            // lazy and only runs once enumerated.
            var paths = new Queue<RunbookPath>();
            var path = new RunbookPath(this);
            path.Add(ancestor);
            paths.Enqueue(path);
            while (paths.Any())
            {
                path = paths.Dequeue();
                Activity node = path.Last;

                if (comparer.Equals(node, descendant))
                {
                    yield return path;
                    // The search stops at the target, so a returned path never runs past the
                    // descendant and then back to it.
                    continue;
                }

                // Skip known paths and when no child activities are found.
                foreach (Activity child in GetChildren(node).Where(x => !path.Contains(x)))
                {
                    var newPath = new RunbookPath(path);
                    newPath.Add(child);

                    paths.Enqueue(newPath);
                }
            }
        }

        /// <summary>
        /// Finds all the activities which are ancestors of the specified activity
        /// </summary>
        public IEnumerable<Activity> FindAncestors(Activity activity)
        {
            // Keyed by Id so each ancestor is reported once, even when several links reach it.
            var nodes = new Dictionary<string, Activity>();
            var queue = new Queue<Activity>();
            queue.Enqueue(activity);
            while (queue.Any())
            {
                Activity child = queue.Dequeue();
                foreach (Activity parent in GetParents(child))
                {
                    // The starting activity is excluded, so a cycle back to it does not list it as
                    // its own ancestor.
                    if (!ReferenceEquals(parent, activity) && !nodes.ContainsKey(parent.Id))
                    {
                        nodes.Add(parent.Id, parent);
                        queue.Enqueue(parent);
                    }
                }
            }

            return nodes.Values;
        }

        /// <summary>
        /// Finds all the activities which are descendents of the specified activity
        /// </summary>
        public IEnumerable<Activity> FindDescendants(Activity activity)
        {
            // The start activity is not excluded here, so in a cyclic graph it can show up among
            // its own descendants.
            var nodes = new Dictionary<string, Activity>();
            var queue = new Queue<Activity>();
            queue.Enqueue(activity);
            while (queue.Any())
            {
                Activity parent = queue.Dequeue();
                foreach (Activity child in GetChildren(parent))
                {
                    if (!nodes.ContainsKey(child.Id))
                    {
                        nodes.Add(child.Id, child);
                        queue.Enqueue(child);
                    }
                }
            }

            return nodes.Values;
        }

        /// <summary>
        /// Gets the activity with the specified id. Returns null if the activity is not found.
        /// </summary>
        /// <param name="id">The Id of the <see cref="Activity"/> to fetch.</param>
        /// <returns>The <see cref="Activity"/> with the specified Id, or <c>null</c> if it is not found.</returns>
        /// <exception cref="System.ArgumentException"><paramref name="id"/> is <c>null</c> or empty.</exception>
        public Activity GetActivity(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new System.ArgumentException("Value cannot be null or empty.", nameof(id));
            }

            return Activities.FirstOrDefault(x => x.Id.Equals(id, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets all links to and from the specified activity
        /// </summary>
        public IEnumerable<ActivityLink> GetAllLinks(Activity activity)
        {
            if (activity == null)
            {
                throw new System.ArgumentNullException(nameof(activity));
            }

            return Links.Where(x => activity.Id.Equals(x.ParentActivity, System.StringComparison.OrdinalIgnoreCase)
                || activity.Id.Equals(x.ChildActivity, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the child activities of the specified activity
        /// </summary>
        public IEnumerable<Activity> GetChildren(Activity parent)
        {
            if (parent == null)
            {
                throw new System.ArgumentNullException(nameof(parent));
            }

            // A link whose child id matches no activity yields null here, because GetActivity
            // returns null for unknown ids.
            return _links.Where(link => parent.Id.Equals(link.ParentActivity, System.StringComparison.OrdinalIgnoreCase))
                         .Where(link => link.ChildActivity.IsNotNullOrEmpty())
                         .Select(link => GetActivity(link.ChildActivity));
        }

        /// <summary>
        /// Finds all the links with the specified activity as the child
        /// </summary>
        public IEnumerable<ActivityLink> GetIncomingLinks(Activity activity) => Links.Where(x => x.ChildActivity == activity.Id);

        /// <summary>
        /// Gets all nodes in the graph with no child activities
        /// </summary>
        public IEnumerable<Activity> GetLeafActivities()
        {
            // Links whose parent id matches no activity just add unused entries; every activity
            // that is not a parent counts as a leaf.
            var parentIds = Links.Select(x => x.ParentActivity).Distinct().ToList();
            return Activities.Where(x => !parentIds.Contains(x.Id));
        }

        /// <summary>
        /// Gets the link between the specified activities
        /// </summary>
        public ActivityLink GetLink(Activity parent, Activity child)
        {
            if (parent == null)
            {
                throw new System.ArgumentNullException(nameof(parent));
            }
            if (child == null)
            {
                throw new System.ArgumentNullException(nameof(child));
            }

            return GetLink(parent.Id, child.Id);
        }

        /// <summary>
        /// Gets the link between the specified activities
        /// </summary>
        public ActivityLink GetLink(string parentId, string childId)
        {
            if (string.IsNullOrEmpty(parentId))
            {
                throw new System.ArgumentException("Value cannot be null or empty.", nameof(parentId));
            }
            if (string.IsNullOrEmpty(childId))
            {
                throw new System.ArgumentException("Value cannot be null or empty.", nameof(childId));
            }

            return Links.FirstOrDefault(x
                => parentId.Equals(x.ParentActivity, System.StringComparison.OrdinalIgnoreCase)
                && childId.Equals(x.ChildActivity, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Finds all the links with the specified activity as the parent
        /// </summary>
        public IEnumerable<ActivityLink> GetOutgoingLinks(Activity activity) => Links.Where(x => x.ParentActivity == activity.Id);

        /// <summary>
        /// Gets the parameter with the specified name, or null if no parameter exists with that name.
        /// Parameters are case insensitive.
        /// </summary>
        public RunbookParameter GetParameter(string name) => Parameters.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Gets a collection of the parents of the specified child
        /// </summary>
        public IEnumerable<Activity> GetParents(Activity child)
        {
            IEnumerable<ActivityLink> parentLinks = Links.Where(x => x.ChildActivity?.Equals(child.Id, System.StringComparison.OrdinalIgnoreCase) ?? false);
            foreach (ActivityLink link in parentLinks)
            {
                // Links whose parent id matches no activity are skipped rather than yielded as
                // null.
                Activity parentActivity = GetActivity(link.ParentActivity);
                if (parentActivity != null)
                {
                    yield return parentActivity;
                }
            }
        }

        /// <summary>
        /// Gets all activities in the graph with no parent
        /// </summary>
        public IEnumerable<Activity> GetRootActivities()
        {
            // This comparison is case-sensitive, so it can disagree with GetParents and
            // IsRootActivity when ids differ only in case.
            return _activities.Where(activity => Links.All(x => x.ChildActivity != activity.Id));
        }

        /// <summary>
        /// Returns true if the activity graph has one or more cycles
        /// </summary>
        public bool IsCyclical()
        {
            // This is a three-colour depth-first search: unvisited, on the current stack
            // (searching), and finished (completed).
            var unvisited = Activities.ToDictionary(x => x.Id, x => x);
            var searching = new Dictionary<string, Activity>();
            var completed = new HashSet<string>();

            bool Search(Activity activity)
            {
                // Removing the activity on entry stops the outer loop from starting it again as a
                // new root.
                unvisited.Remove(activity.Id);
                searching.Add(activity.Id, activity);
                foreach (Activity child in GetChildren(activity))
                {
                    if (completed.Contains(child.Id))
                    {
                        continue;
                    }
                    // Reaching an activity that is still on the stack means a back edge, which is
                    // a cycle.
                    if (searching.ContainsKey(child.Id))
                    {
                        // Cycle detected - exit
                        return true;
                    }
                    if (Search(child))
                    {
                        return true;
                    }
                }

                // An activity is marked finished only after all its descendants are explored, so
                // later searches can skip it.
                searching.Remove(activity.Id);
                completed.Add(activity.Id);
                return false;
            }

            while (unvisited.Any())
            {
                // Each outer pass removes at least the activity it starts from, so the loop always
                // ends.
                Activity current = unvisited.First().Value;
                if (Search(current))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether the activity is an error handler for a parent in the runbook graph.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="activity"/> is <c>null</c>.</exception>
        public bool IsErrorHandler(Activity activity)
        {
            if (activity == null)
            {
                throw new System.ArgumentNullException(nameof(activity));
            }

            // An activity counts as an error handler when at least one incoming link carries the
            // error stream, even if its other incoming links do not.
            return Links.Where(link => link.ChildActivity?.Equals(activity.Id, System.StringComparison.OrdinalIgnoreCase) ?? false)
                        .Any(link => link.LinkStreamType == LinkStreamType.Error);
        }

        /// <summary>
        /// Checks for any links which pipe the output of the parent into the child.
        /// </summary>
        public bool HasPiplelineFrom(Activity ancestor, Activity descendant) => FindAllPaths(ancestor, descendant).Any(x => x.IsPipeline);

        /// <summary>
        /// Returns whether the activity has any parents in the activity graph
        /// </summary>
        public bool IsRootActivity(Activity activity)
        {
            if (activity == null)
            {
                throw new System.ArgumentNullException(nameof(activity));
            }

            return !GetParents(activity).Any();
        }

        /// <summary>
        /// Checks for any paths which run the child in sequence after the parent.
        /// </summary>
        public bool HasSequenceFrom(Activity ancestor, Activity descendant) => FindAllPaths(ancestor, descendant).Any(x => x.IsSequence);

        /// <summary>
        /// Returns whether the specified link is valid and can be used in a runbook
        /// </summary>
        public bool IsValidLink(ActivityLink link)
        {
            if (link == null)
            {
                throw new System.ArgumentNullException(nameof(link));
            }

            // If either end of the link is null, then the link is not valid
            if (link.ParentActivity == null || link.ChildActivity == null)
            {
                return false;
            }

            // If this is a link to or from self, then the link is not valid
            if (link.ParentActivity == link.ChildActivity)
            {
                return false;
            }

            // If there is an identical link already, then the link is not valid
            ActivityLink existingLink = Links.FirstOrDefault(x => x.ChildActivity == link.ChildActivity && x.ParentActivity == link.ParentActivity);
            // Comparing by reference lets a link that is already in the runbook be checked again
            // without clashing with itself.
            if ((existingLink != null) && (!ReferenceEquals(existingLink, link)))
            {
                return false;
            }

            // If the parent activity is disabled, then the link is not valid
            if (!GetActivity(link.ParentActivity).IsEnabled)
            {
                return false;
            }

            // If the child activity is disabled, then the link is not valid
            if (!GetActivity(link.ChildActivity).IsEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get all links in this runbook
        /// </summary>
        public IEnumerable<ActivityLink> Links => _links;

        /// <summary>
        /// The set of outputs provided by this runbook
        /// </summary>
        public IEnumerable<RunbookOutput> OutputTypes => _outputTypes;

        /// <summary>
        /// Gets the parameters to this runbook
        /// </summary>
        public IEnumerable<RunbookParameter> Parameters => _parameters;

        /// <summary>
        /// Removes the specified link from this runbook
        /// </summary>
        public void Remove(ActivityLink link)
        {
            if (link == null)
            {
                throw new System.ArgumentNullException(nameof(link));
            }

            _links.Remove(link);

            // Removing a link can cut an activity off from the source of its output data source,
            // so such references are cleared.
            UpdateActivityOutputDataSources();
        }

        /// <summary>
        /// Removes the specified Activity from the runbook
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="activity"/> is <c>null</c>.</exception>
        public void RemoveActivity(Activity activity)
        {
            if (activity == null)
            {
                throw new System.ArgumentNullException(nameof(activity));
            }

            _activities.Remove(activity);
        }

        /// <summary>
        /// Removes the specified output from this runbook
        /// </summary>
        public void RemoveOutput(RunbookOutput output) => _outputTypes.Remove(output);

        /// <summary>
        /// Removes the specified parameter from this runbook
        /// </summary>
        public void RemoveParameter(RunbookParameter parameter)
        {
            // Every data source naming a parameter that no longer exists has its name cleared, not
            // only those that named the removed one.
            _parameters.Remove(parameter);
            UpdateRunbookParameterDataSources();
        }

        /// <summary>
        /// Adds a pipeline link
        /// </summary>
        public void AddPipelineLink(Activity parent, Activity child)
        {
            // Both activities are added or updated first, so the link never refers to an activity
            // this runbook does not hold.
            AddOrUpdate(parent);
            AddOrUpdate(child);

            var link = new ActivityLink
            {
                ParentActivity = parent?.Id ?? throw new System.ArgumentNullException(nameof(parent)),
                ChildActivity = child?.Id ?? throw new System.ArgumentNullException(nameof(child)),
                LinkType = LinkType.Pipeline,
            };

            AddOrUpdate(link);
        }

        /// <summary>
        /// Adds a sequence link
        /// </summary>
        public void AddSequenceLink(Activity parent, Activity child)
        {
            AddOrUpdate(parent);
            AddOrUpdate(child);

            var link = new ActivityLink
            {
                ParentActivity = parent?.Id ?? throw new System.ArgumentNullException(nameof(parent)),
                ChildActivity = child?.Id ?? throw new System.ArgumentNullException(nameof(child)),
                LinkType = LinkType.Sequence,
            };

            AddOrUpdate(link);
        }

        /// <summary>
        /// Human-readable form of this runbook
        /// </summary>
        public override string ToString() => Name;

        /// <summary>
        /// Updates data sources if a parameter name is changed
        /// </summary>
        public void UpdateRunbookParameterDataSources(string oldName, string newName)
        {
            foreach (ParameterizedActivity parameterized in Activities.OfType<ParameterizedActivity>())
            {
                foreach (KeyValuePair<string, IDataSource> kvp in parameterized.Parameters)
                {
                    if (kvp.Value is RunbookParameterDataSource runbookParameterDataSource)
                    {
                        // Names are matched here with the current culture, while the delete path
                        // and GetParameter ignore case.
                        if (runbookParameterDataSource.ParameterName.Equals(oldName, System.StringComparison.CurrentCulture))
                        {
                            runbookParameterDataSource.ParameterName = newName;
                        }
                    }
                }

                // Smart activities also read parameters through their filters, so those data
                // sources have to be renamed as well.
                if (parameterized is SmartActivity smart)
                {
                    foreach (FilterValue filter in smart.Filters)
                    {
                        if (filter.DataSource is RunbookParameterDataSource runbookParameterDataSource)
                        {
                            if (runbookParameterDataSource.ParameterName.Equals(oldName, System.StringComparison.CurrentCulture))
                            {
                                runbookParameterDataSource.ParameterName = newName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates any data sources on this runbook where the parameter has been deleted
        /// </summary>
        public void UpdateRunbookParameterDataSources()
        {
            foreach (var activity in Activities)
            {
                if (activity is ParameterizedActivity parameterized)
                {
                    // ToList takes a snapshot of the parameters before they are walked.
                    foreach (var kvp in parameterized.Parameters.ToList())
                    {
                        IDataSource dataSource = kvp.Value;

                        if (dataSource is RunbookParameterDataSource runbookParameterDataSource)
                        {
                            if (!Parameters.Any(x => x.Name.EqualsIgnoreCase(runbookParameterDataSource.ParameterName)))
                            {
                                // The parameter name is cleared rather than the data source
                                // replaced, so the activity keeps a parameter data source that
                                // names nothing.
                                runbookParameterDataSource.ParameterName = string.Empty;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates data sources on any activities with a reference an activity which has been renamed
        /// </summary>
        private void UpdateActivityOutputDataSources(string oldName, string newName)
        {
            foreach (Activity activity in Activities)
            {
                if (activity is ParameterizedActivity parameterized)
                {
                    foreach (var kvp in parameterized.Parameters.ToList())
                    {
                        IDataSource dataSource = kvp.Value;

                        if (dataSource is ActivityOutputDataSource activityOutputDataSource)
                        {
                            // Output data sources name the source activity without regard to case.
                            if (activityOutputDataSource.ActivityName.EqualsIgnoreCase(oldName))
                            {
                                activityOutputDataSource.ActivityName = newName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates any data sources on this runbook where the specified activity is referenced, but not in the same
        /// activity pipeline, so will not be available.
        /// </summary>
        private void UpdateActivityOutputDataSources()
        {
            foreach (Activity activity in Activities)
            {
                if (activity is ParameterizedActivity parameterized)
                {
                    foreach (var kvp in parameterized.Parameters.ToList())
                    {
                        IDataSource dataSource = kvp.Value;

                        if (dataSource is ActivityOutputDataSource activityOutputDataSource)
                        {
                            // Ancestors are found again for each output data source, so one
                            // activity with many such sources repeats the same graph walk.
                            IEnumerable<Activity> parentActivities = FindAncestors(parameterized).ToList();

                            // An output is only usable from an activity upstream; if the named
                            // activity is no longer an ancestor, both its name and path are
                            // cleared.
                            if (!parentActivities.Any(x => x.Name.EqualsIgnoreCase(activityOutputDataSource.ActivityName)))
                            {
                                activityOutputDataSource.ActivityName = string.Empty;
                                activityOutputDataSource.Path = string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }
}
