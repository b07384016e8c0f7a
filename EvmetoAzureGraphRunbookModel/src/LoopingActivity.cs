using Evmeto.Azure.GraphRunbook.Model.ExecutableView;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// An activity that can repeat until its exit condition holds, waiting LoopDelay between runs.
    /// </summary>
    public abstract class LoopingActivity : Activity
    {
        protected LoopingActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        public Condition LoopExitCondition { get; set; }

        public IValueDescriptor LoopDelay { get; set; }
    }
}
