using System;
using System.Linq;

using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class InvokeRunbookActivity : ParameterizedActivity
    {
        [JsonConstructor]
        public InvokeRunbookActivity(InvokeRunbookActivityType activityType, string id = null)
            : base(id)
        {
            if (activityType == null)
            {
                throw new ArgumentNullException(nameof(activityType));
            }

            // A new invoke-runbook activity is named after the runbook it calls.
            Name = activityType.CommandName;
            ActivityType = activityType;
        }

        public InvokeRunbookActivity(InvokeRunbookActivity other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The activity type is copied deeply so that editing the copy's parameters leaves the
            // original alone.
            ActivityType = new InvokeRunbookActivityType(other.ActivityType);
        }

        /// <summary>
        /// Gets the type of this activity
        /// </summary>
        public InvokeRunbookActivityType ActivityType { get; }

        /// <summary>
        /// Visits the runbook activity
        /// </summary>
        public override void Accept(IActivityVisitor visitor) => visitor.Visit(this);

        /// <summary>
        /// Visits the activity and returns a value
        /// </summary>
        public override T Accept<T>(IActivityVisitor<T> visitor) => visitor.Visit(this);

        /// <summary>
        /// Copy constructor
        /// </summary>
        public override RunbookElement Copy() => new InvokeRunbookActivity(this);

        /// <summary>
        /// Gets the <see cref="Parameter"/> with the specified identifier.
        /// </summary>
        public override bool TryGetParameter(string id, out Parameter parameter)
        {
            // Ids are compared ordinally and case-sensitively; the first match wins and the result
            // is null when nothing matches.
            parameter = ActivityType.Parameters.FirstOrDefault(x => x.Id == id);

            return parameter != null;
        }
    }
}
