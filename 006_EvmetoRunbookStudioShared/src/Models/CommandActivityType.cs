using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Describes the type of the <see cref="CommandActivity"/>
    /// </summary>
    public sealed class CommandActivityType : InvocationActivityType
    {
        private List<ParameterSet> _parameterSets;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="commandName">The command name.</param>
        /// <param name="parameterSets"></param>
        [JsonConstructor]
        public CommandActivityType(string moduleName, string commandName, IEnumerable<ParameterSet> parameterSets = null) 
            : base(commandName)
        {
            // A null parameterSets leaves the list unset; the getter then returns an empty list.
            ModuleName = moduleName;
            ParameterSets = parameterSets?.ToList();
        }

        /// <summary>
        ///     Copy constructor
        /// </summary>
        /// <param name="other">Source option.</param>
        public CommandActivityType(CommandActivityType other)
            : base(other)
        {
            ModuleName = other.ModuleName;
            // ParameterSets is empty at this point, so this fills it with deep copies of the
            // source's sets.
            ParameterSets.AddRange(other.ParameterSets
                .Select(x=>new ParameterSet(x)));
        }

        public CommandActivityType(PowerShellCommand command) : base(command?.Name)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            ModuleName = command.ModuleName;
            // The setter copies the list, so adding or removing sets here does not change the
            // command's list. The sets themselves are shared.
            ParameterSets = command.ParameterSets;
            OutputTypes = command.OutputTypes;
        }
        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName { get; }

        /// <summary>
        /// Gets or sets the parameter sets.
        /// </summary>
        /// <value>The parameter sets.</value>
        public List<ParameterSet> ParameterSets
        {
            get => _parameterSets ?? (_parameterSets = new List<ParameterSet>());
            // Copies the incoming sequence so that outside changes to the list given do not show
            // here.
            set => _parameterSets = value? .ToList();
        }

        /// <summary>
        /// Gets the default parameter set.
        /// </summary>
        public ParameterSet GetDefaultParameterSet()
        {
            // Picks in this order: the set flagged IsDefault, then one named "Default", then
            // "__AllParameterSets" (case-insensitive), then the first set. Returns null only when
            // there are no sets.
            ParameterSet parameterSet = ParameterSets.FirstOrDefault(x => x.IsDefault);

            if (parameterSet == null)
            {
                parameterSet = ParameterSets.FirstOrDefault(x => x.Name.Equals("Default", StringComparison.OrdinalIgnoreCase))
                               ?? ParameterSets.FirstOrDefault(x => x.Name.Equals("__AllParameterSets", StringComparison.OrdinalIgnoreCase))
                               ?? ParameterSets.FirstOrDefault();
            }

            return parameterSet;
        }

        /// <summary>
        /// Executes the specified <paramref name="visitor"/> passthrough the underlying type.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInvocationActivityTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Executes the specified <paramref name="visitor"/> passthrough the underlying type.
        /// </summary>
        /// <typeparam name="T">The data type the visitor returns.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        public override T Accept<T>(IInvocationActivityTypeVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return CommandName + " (" + ModuleName + ")";
        }
    }
}
