using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// PowerShell command
    /// </summary>
    public sealed class CommandActivity : ParameterizedActivity
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="activityType">The activity type.</param>
        /// <param name="id">The id.</param>
        /// <exception cref="ArgumentNullException"><paramref name="activityType" /> is <c>null</c>.</exception>
        [JsonConstructor]
        public CommandActivity(CommandActivityType activityType, string id = null)
            : base(id)
        {
            // The activity takes its name from the command. It starts on the parameter set flagged
            // IsDefault, or null when none is flagged.
            ActivityType = activityType ?? throw new ArgumentNullException(nameof(activityType));

            Name = activityType.CommandName;
            ParameterSet = activityType.ParameterSets?.FirstOrDefault(x => x.IsDefault)?.Name;
        }

        /// <summary>
        ///     Copy constructor
        /// </summary>
        /// <param name="other">Source object.</param>
        public CommandActivity(CommandActivity other)
            : base(other)
        {
            // The type is deep-copied so that edits to its parameter sets do not reach the source
            // activity.
            ActivityType = new CommandActivityType(other.ActivityType);
            ParameterSet = other.ParameterSet;
        }

        /// <summary>
        /// Gets the type of the activity.
        /// </summary>
        /// <value>The type of the activity.</value>
        public CommandActivityType ActivityType { get; }

        /// <summary>
        /// Gets or sets the parameter set name.
        /// </summary>
        /// <value>The parameter set.</value>
        public string ParameterSet { get; set; }

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <typeparam name="T">The data type the visitor returns.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        ///     Returns a deep copy of the current instance
        /// </summary>
        /// <returns>A deep copy of the current instance</returns>
        public override RunbookElement Copy()
        {
            return new CommandActivity(this);
        }

        /// <summary>
        /// Tries the get parameter.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parameter">The parameter.</param>
        public override bool TryGetParameter(string id, out Parameter parameter)
        {
            // The parameter set is found by exact, case-sensitive name. A null or unknown
            // ParameterSet gives false, not an exception.
            ParameterSet activityTypeParameterSet = ActivityType.ParameterSets.FirstOrDefault(x => x.Name == ParameterSet);

            // Parameter IDs are matched ordinally.
            parameter = activityTypeParameterSet?.Parameters.FirstOrDefault(x => x.Id == id);

            return parameter != null;
        }
    }
}
