using System.Collections.Generic;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// What an invocation activity calls, with the parameter sets it accepts.
    /// </summary>
    public abstract class InvocationActivityType
    {
        public string CommandName { get; set; }

        public List<ParameterSet> InputParameterSets { get; set; } = new List<ParameterSet>();
    }

    /// <summary>
    /// A command of a module.
    /// </summary>
    public sealed class CommandActivityType : InvocationActivityType
    {
        public string ModuleName { get; set; }
    }

    /// <summary>
    /// A runbook called by name.
    /// </summary>
    public sealed class InvokeRunbookActivityType : InvocationActivityType
    {
    }
}
