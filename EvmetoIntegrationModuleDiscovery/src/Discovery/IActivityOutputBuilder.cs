/*
 * Fluent builder for one output, returned by IDesignContext.AddOutput; each call returns the
 * builder for chaining.
 */
using System;

namespace Evmeto.IntegrationModule.Discovery
{
    public interface IActivityOutputBuilder
    {
        IActivityOutputBuilder WithDataType(Type value);

        IActivityOutputBuilder WithDescription(string value);

        IActivityOutputBuilder WithDisplayName(string value);
    }
}
