using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// What a smart activity declares at design time: its discovery parameters, parameters,
    /// filters and outputs.
    /// </summary>
    public interface IDesignContext
    {
        string ActivityName { get; }

        IDictionary<string, string> Properties { get; }

        bool HasPropertyChanged(string name);

        IDiscoveryParameterBuilder AddDiscovery(string id);

        IActivityParameterBuilder AddParameter(string id);

        IActivityFilterBuilder AddFilter(string id);

        IActivityOutputBuilder AddOutput(string id);

        IDesignContext AddOutputType(Type type);
    }
}
