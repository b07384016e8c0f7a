/*
 * Describes a runbook invocation command: the inherited command name and output types, plus a
 * parameter list. The copy constructor rebuilds every parameter, and visitors dispatch on this
 * concrete type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class InvokeRunbookActivityType : InvocationActivityType
    {
        private IList<Parameter> _parameters;

        [Newtonsoft.Json.JsonConstructor]
        public InvokeRunbookActivityType(string commandName)
            : base(commandName)
        {
        }

        public InvokeRunbookActivityType(InvokeRunbookActivityType other)
            : base(other)
        {
            Parameters = other.Parameters.Select(x => new Parameter(x)).ToList();
        }

        public IList<Parameter> Parameters
        {
            get => _parameters ?? (_parameters = new List<Parameter>());
            // Assigning copies the given list into a new one. Assigning null clears the field, and
            // the getter then creates an empty list, so reads never return null.
            set => _parameters = value != null ? new List<Parameter>(value) : null;
        }

        public override void Accept(IInvocationActivityTypeVisitor visitor) => visitor.Visit(this);

        public override T Accept<T>(IInvocationActivityTypeVisitor<T> visitor) => visitor.Visit(this);

        public override string ToString() => CommandName;
    }
}
