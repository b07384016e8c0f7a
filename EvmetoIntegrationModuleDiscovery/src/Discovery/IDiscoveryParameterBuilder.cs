/*
 * Fluent builder for one discovery parameter, returned by IDesignContext.AddDiscovery. IsOptional
 * defaults to true, and WithFileBrowser's filter defaults to null. WithOption returns an
 * IOptionBuilder that cannot return to this builder, so option calls go last.
 */
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    public interface IDiscoveryParameterBuilder
    {
        IDiscoveryParameterBuilder IsOptional(bool value = true);

        IDiscoveryParameterBuilder WithDescription(string description);

        IDiscoveryParameterBuilder WithFileBrowser(string filter = null);

        IDiscoveryParameterBuilder WithFolderBrowser();

        IOptionBuilder WithOption(object value);

        IDiscoveryParameterBuilder WithOptions(params object[] values);

        IDiscoveryParameterBuilder WithOptions(IEnumerable<object> values);

        IDiscoveryParameterBuilder WithValue(object value);

        IDiscoveryParameterBuilder WithValues(params object[] values);

        IDiscoveryParameterBuilder WithValues(IEnumerable<object> values);
    }
}
