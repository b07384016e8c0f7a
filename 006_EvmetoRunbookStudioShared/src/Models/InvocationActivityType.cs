using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Base class for <see cref="InvokeRunbookActivityType"/> and <see cref="PowerShellActivityType"/>
    /// </summary>
    public abstract class InvocationActivityType
    {
        private ICollection<string> _outputTypes;

        /// <summary>
        /// Runs the visitor's action on this <see cref="InvokeRunbookActivityType"/>.
        /// </summary>
        public abstract void Accept(IInvocationActivityTypeVisitor visitor);

        /// <summary>
        /// Runs the visitor's result-returning function on this <see cref="InvokeRunbookActivityType"/>.
        /// </summary>
        public abstract T Accept<T>(IInvocationActivityTypeVisitor<T> visitor);

        /// <summary>
        /// Initializes a new instance of the <see cref="InvocationActivityType"/> class.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="commandName"/> is <c>null</c>.</exception>
        protected InvocationActivityType(string commandName)
        {
            CommandName = commandName ?? throw new ArgumentNullException(nameof(commandName));
        }

        protected InvocationActivityType(InvocationActivityType other)
        {
            CommandName = other.CommandName;
            // The list is copied, so changing one type's output types does not affect the other's;
            // a null list from the source becomes an empty one.
            OutputTypes = new List<string>(other.OutputTypes);
        }

        /// <summary>
        /// The Name of the command represented by this <see cref="InvocationActivityType"/>.
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// The set of output types supported by the command
        /// </summary>
        public ICollection<string> OutputTypes
        {
            get => _outputTypes ?? (_outputTypes = new List<string>());
            // The setter keeps its own copy of the collection and throws when given null.
            set => _outputTypes = value.ToList();
        }
    }
}
