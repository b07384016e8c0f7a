/*
 * Inline-script activity that dispatches to the visitor's IInlineScriptActivity overload.
 */
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Runs a script block inline.
    /// </summary>
    public sealed class InlineScriptActivity : LoopingActivity, IInlineScriptActivity
    {
        public InlineScriptActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        public string ScriptBlock { get; set; }

        public string CustomParameters { get; set; }

        /// <summary>
        /// Passing this chooses the Visit overload by its static type, which is why each activity
        /// class overrides Accept itself.
        /// </summary>
        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
