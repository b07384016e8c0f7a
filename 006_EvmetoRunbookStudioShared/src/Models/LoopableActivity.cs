using System;

using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Defines an activity which can be looped over the results of its parent activity, with an end condition.
    /// </summary>
    public abstract class LoopableActivity : Activity, ILoopableActivity
    {
        private ConditionalExpression _conditionalExpression;

        /// <summary>
        /// Creates a new <see cref="LoopableActivity"/>
        /// </summary>
        protected LoopableActivity(string id = null)
            : base(id)
        {
            // A zero delay means iterations run back to back.
            LoopDelay = TimeSpan.FromSeconds(0);
        }

        protected LoopableActivity(LoopableActivity other) : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            LoopDelay = other.LoopDelay;
            // The exit condition is copied through the getter, so a source with no condition still
            // gets an empty one rather than sharing an object.
            LoopExitCondition = new ConditionalExpression(other.LoopExitCondition);
        }

        /// <summary>
        /// The bool value of this expression is used to determine if the loop should exit.
        /// </summary>
        public ConditionalExpression LoopExitCondition
        {
            // The condition is created on first read, so callers never see null even after null is
            // assigned.
            get => _conditionalExpression ?? (_conditionalExpression = new ConditionalExpression());
            set => _conditionalExpression = value;
        }

        /// <summary>
        /// The amount of time to wait between running iterations of this activity.
        /// </summary>
        public TimeSpan LoopDelay { get; set; }
    }
}
