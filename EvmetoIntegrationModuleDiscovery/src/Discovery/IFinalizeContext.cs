using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// The values a smart activity was given, from which the gateway builds the command.
    /// </summary>
    public interface IFinalizeContext
    {
        string ActivityName { get; }

        IDictionary<string, string> Properties { get; }

        bool IsParameterSet(string id);

        bool IsFilterSet(string id);

        IEnumerable<string> ListParametersThatAreSet();

        IEnumerable<string> ListFiltersThatAreSet();

        ICommandActivityBuilder UseParameterSet(string name);
    }
}
