using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Activity representing a junction.
    /// </summary>
    public sealed class JunctionActivity : Activity
    {
        /// <summary>
        /// Creates a new <see cref="JunctionActivity"/>.
        /// </summary>
        [JsonConstructor]
        public JunctionActivity(string id = null)
            : base(id)
        {
            // A new junction is named "Junction" by default until something renames it.
            Name = "Junction";
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public JunctionActivity(JunctionActivity other)
            : base(other)
        {
        }

        /// <summary>
        /// Visits the runbook activity.
        /// </summary>
        public override void Accept(IActivityVisitor visitor) => visitor.Visit(this);

        /// <summary>
        /// Visits the activity and returns a value.
        /// </summary>
        public override T Accept<T>(IActivityVisitor<T> visitor) => visitor.Visit(this);

        /// <summary>
        /// Copies this <see cref="JunctionActivity"/>
        /// </summary>
        public override RunbookElement Copy() => new JunctionActivity(this);
    }
}
