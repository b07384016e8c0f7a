using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Activity which runs an inline PowerShell script
    /// </summary>
    public sealed class InlineScriptActivity : LoopableActivity, IExceptionHandling
    {
        /// <summary>
        /// Creates a new <see cref="InlineScriptActivity"/>
        /// </summary>
        [JsonConstructor]
        public InlineScriptActivity(string id = null)
            : base(id)
        {
            // This default name applies to newly created activities; a deserializer can set a
            // different name after construction.
            Name = "Inline Script";
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public InlineScriptActivity(InlineScriptActivity other)
            : base(other)
        {
            // The strings are shared, not duplicated; that is safe because strings are immutable.
            CustomParameters = other.CustomParameters;
            ScriptBlock = other.ScriptBlock;
            ExceptionsToErrors = other.ExceptionsToErrors;
        }

        /// <summary>
        /// Gets or sets the custom parameters to this activity
        /// </summary>
        public string CustomParameters { get; set; }

        /// <summary>
        /// Gets or sets the script block to run in this activity
        /// </summary>
        public string ScriptBlock { get; set; }

        /// <summary>
        /// If true, exceptions will be captured and converted to error messages.
        /// </summary>
        public bool ExceptionsToErrors { get; set; }

        /// <summary>
        /// Visits the runbook activity
        /// </summary>
        public override void Accept(IActivityVisitor visitor) => visitor.Visit(this);

        /// <summary>
        /// Visits the activity and returns a value
        /// </summary>
        public override T Accept<T>(IActivityVisitor<T> visitor) => visitor.Visit(this);

        /// <summary>
        /// Copies this <see cref="InlineScriptActivity"/>
        /// </summary>
        public override RunbookElement Copy() => new InlineScriptActivity(this);
    }
}
