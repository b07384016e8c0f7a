/*
 * A loopable activity holding three script text sections, an output type name and an
 * ExceptionsToErrors switch. It takes part in activity visitors through Accept and duplicates
 * itself through Copy.
 */
using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class WorkflowScriptActivity : LoopableActivity, IExceptionHandling
    {
        public string Begin { get; set; } = string.Empty;

        public string Process  { get; set; } = string.Empty;

        public string End { get; set; } = string.Empty;

        public string OutputTypeName { get; set;} = string.Empty;

        [JsonConstructor]
        public WorkflowScriptActivity(string id = null)
            : base(id)
        {
            // This is set after the base constructor runs, so it replaces any name the base sets.
            Name = "Code";
        }

        public WorkflowScriptActivity(WorkflowScriptActivity other) : base(other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // The base copy constructor handles the inherited state, and these lines copy only the
            // properties declared here, so a new property needs a line here too.
            Begin = other.Begin;
            Process = other.Process;
            End = other.End;
            OutputTypeName = other.OutputTypeName;
            ExceptionsToErrors = other.ExceptionsToErrors;
        }

        public bool ExceptionsToErrors { get; set; }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override RunbookElement Copy()
        {
            return new WorkflowScriptActivity(this);
        }
    }
}
