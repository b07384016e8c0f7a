/*
 * Describes a looping activity whose work is given as three blocks of workflow script text. It
 * also lists the type names of its output and whether exceptions are turned into errors. The
 * inherited loop exit condition and delay apply to it as well.
 */
using System.Collections.Generic;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Runs workflow script in its begin, process and end blocks.
    /// </summary>
    public sealed class WorkflowScriptActivity : LoopingActivity, IWorkflowScriptActivity
    {
        public WorkflowScriptActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        public string Begin { get; set; }

        public string Process { get; set; }

        public string End { get; set; }

        public List<string> OutputTypeNames { get; set; } = new List<string>();

        public bool ExceptionsToErrors { get; set; }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
