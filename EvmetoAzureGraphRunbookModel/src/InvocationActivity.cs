using System.Collections.Generic;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// An activity that calls a command or a runbook, with a value for each parameter it sets.
    /// </summary>
    public abstract class InvocationActivity : LoopingActivity, IInvocationActivity
    {
        protected InvocationActivity(string name, InvocationActivityType invocationActivityType, string entityId)
            : base(name, entityId)
        {
            InvocationActivityType = invocationActivityType;
        }

        public InvocationActivityType InvocationActivityType { get; private set; }

        /// <summary>
        /// Parameter values by parameter name.
        /// </summary>
        public IDictionary<ParameterName, IValueDescriptor> Parameters { get; } = new Dictionary<ParameterName, IValueDescriptor>();

        /// <summary>
        /// Parameters given as one text instead of through <see cref="Parameters"/>.
        /// </summary>
        public string CustomParameters { get; set; }

        public string ParameterSetName { get; set; }

        public bool ExceptionsToErrors { get; set; }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
