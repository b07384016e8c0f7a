using Evmeto.Azure.GraphRunbook.Model.ExecutableView;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Waits for its incoming branches before going on.
    /// </summary>
    public sealed class JunctionActivity : Activity, IJunctionActivity
    {
        public JunctionActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
