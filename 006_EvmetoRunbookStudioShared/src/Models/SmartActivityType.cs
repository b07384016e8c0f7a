/*
 * Invocation activity type that adds a module name to the command name kept by the base class. It
 * supports copying and dispatches to the matching overload of either invocation type visitor.
 */
using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Smart activity buffer for smart activity
    /// </summary>
    public sealed class SmartActivityType : InvocationActivityType
    {
        [JsonConstructor]
        public SmartActivityType(string moduleName, string commandName)
            : base(commandName)
        {
            ModuleName = moduleName;
        }

        public SmartActivityType(SmartActivityType other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            ModuleName = other.ModuleName;
        }

        public string ModuleName { get; set; }

        public override void Accept(IInvocationActivityTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IInvocationActivityTypeVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            // For command Get-Item in module Mod this gives "Get-Item (Mod)"; a null module name
            // concatenates as empty, giving "Get-Item ()".
            return CommandName + " (" + ModuleName + ")";
        }
    }
}
