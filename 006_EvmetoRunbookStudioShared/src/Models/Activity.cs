using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines the base class to all activities
    /// </summary>
    public abstract class Activity : RunbookElement
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="id"></param>
        protected Activity(string id = null)
            : base(id)
        {
            // A new activity starts at the origin, so Position is never null and the copy
            // constructor can read X and Y from it.
            Position = new Position(0, 0);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        protected Activity(Activity other) : base(other)
        {            
            // Runs only after the base copy has already used other, so a null source may fail in
            // the base before this check.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
           
            IsCheckpoint = other.IsCheckpoint;
            // A new Position is built so that moving the copy does not move the original.
            Position = new Position(other.Position.X, other.Position.Y);
        }

        /// <summary>
        /// Activity links that go into this activity.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ActivityLink> IncomingLinks => Runbook.GetIncomingLinks(this);

        /// <summary>
        /// Indicates whether this activity is a checkpoint
        /// </summary>
        public bool IsCheckpoint { get; set; }

        /// <summary>
        /// Activity links that go out of this activity into new paths.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ActivityLink> OutgoingLinks => Runbook.GetOutgoingLinks(this);

        /// <summary>
        /// Position of the activity relative to other activities.
        /// </summary>
        public Position Position { get; set; }

        /// <summary>
        /// Returns an empty sequence when the activity belongs to no runbook, so callers need not
        /// check for null.
        /// </summary>
        public IEnumerable<Activity> FindAncestors()
        {
            return Runbook?.FindAncestors(this)
                   ?? Array.Empty<Activity>();
        }

        /// <summary>
        /// False when the activity is not in a runbook; the check itself is done by the runbook.
        /// </summary>
        public bool HasPipelineFrom(Activity ancestor)
        {
            return Runbook?.HasPiplelineFrom(ancestor, this)
                   ?? false;
        }

        /// <summary>
        /// False when the activity is not in a runbook; the check itself is done by the runbook.
        /// </summary>
        public bool HasSequenceFrom(Activity ancestor)
        {
            return Runbook?.HasSequenceFrom(ancestor, this)
                   ?? false;
        }

        /// <summary>
        /// Indicates whether <see cref="Activity.Id"/> if two activities are equal using ordinal string comparison.
        /// </summary>
        public static readonly IEqualityComparer<Activity> IdComparer = new ActivitySameId();

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <exception cref="ArgumentNullException"><paramref name="visitor" /> is <c>null</c>.</exception>
        public abstract void Accept(IActivityVisitor visitor);

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <typeparam name="T">The data type the visitor returns.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"><paramref name="visitor" /> is <c>null</c>.</exception>
        public abstract T Accept<T>(IActivityVisitor<T> visitor);
    }

    /// <summary>
    /// Links two activities together.
    /// </summary>
    public sealed class ActivityLink : RunbookElement
    {
        private ConditionalExpression _conditionalExpression;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="id">Optional unique ID</param>
        [JsonConstructor]
        public ActivityLink(string id = null)
            : base(id)
        {
            // A new link defaults to a pipeline on the output stream, drawn with right angles from
            // the parent's bottom to the child's top.
            LinkType = LinkType.Pipeline;
            LinkStreamType=LinkStreamType.Output;
            LinkStyle=LinkStyle.RightAngle;
            ChildActivityPoint= "Top";
            ParentActivityPoint = "Bottom";
        }

        /// <summary>
        /// Activity IDs are copied as they are, so the copy links the same two activities as the
        /// original.
        /// </summary>
        public ActivityLink(ActivityLink other)
            : base(other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            ChildActivity = other.ChildActivity;
            ParentActivity = other.ParentActivity;        
            ChildActivityPoint = other.ChildActivityPoint;
            ParentActivityPoint = other.ParentActivityPoint;
            LinkType = other.LinkType;
            LinkStreamType = other.LinkStreamType;
            LinkStyle = other.LinkStyle;
            IsDynamic = other.IsDynamic;
            // Reading other.Condition creates an empty condition on the source when it had none,
            // so the copy always gets its own condition.
            Condition = new ConditionalExpression(other.Condition);
        }
        /// <summary>
        /// ID of the <see cref="Activity">activity</see> that receives the result of <see cref="ParentActivity"/>.
        /// </summary>
        public string ChildActivity { get; set; }

        public string ChildActivityPoint { get; set; }

        /// <summary>
        /// Never returns null: the first read stores an empty, disabled condition. Setting null
        /// only resets it to that default on the next read.
        /// </summary>
        public ConditionalExpression Condition
        {
            get => _conditionalExpression ?? (_conditionalExpression = new ConditionalExpression());
            set => _conditionalExpression = value;
        }

        public bool IsDynamic { get; set; }

        public LinkStreamType LinkStreamType { get; set; }

        
        public LinkStyle LinkStyle { get; set; }        

        public LinkType LinkType { get; set; }

        /// <summary>
        /// ID of the <see cref="Activity">activity</see> that is executed first.
        /// </summary>
        public string ParentActivity { get; set; }

        public string ParentActivityPoint { get; set; }

        /// <summary>
        /// Returns a deep copy of the current instance
        /// </summary>
        /// <returns>A deep copy of the current instance</returns>
        public override RunbookElement Copy()
        {
            return new ActivityLink(this);
        }

        public override string ToString()
        {
            // An unnamed link shows as "Link".
            if (!string.IsNullOrEmpty(Name)) return Name;

            return "Link";
        }
    }

    /// <summary>
    /// Compares activities by Id with ordinal, case-sensitive comparison; two nulls are equal and a
    /// null never equals a non-null.
    /// </summary>
    public sealed class ActivitySameId : EqualityComparer<Activity>
    {
        public override bool Equals(Activity x, Activity y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;

            return x.Id.Equals(y.Id, StringComparison.Ordinal);
        }

        public override int GetHashCode(Activity activity)
        {
            // A null activity hashes to 0.
            return activity?.Id.GetHashCode() ?? 0;
        }
    }
}
