/*
 * Fluent builder for one filter, returned by IDesignContext.AddFilter. WithOperators takes
 * FilterOperator flags combined with |, and WithOption leaves the chain for an IOptionBuilder.
 */
using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    public interface IActivityFilterBuilder
    {
        IActivityFilterBuilder WithDataType(Type type);

        IActivityFilterBuilder WithDisplayName(string value);

        IActivityFilterBuilder WithIgnoreCase();

        IActivityFilterBuilder WithOperators(FilterOperator value);

        IOptionBuilder WithOption(object value);

        IActivityFilterBuilder WithOptions(params object[] values);

        IActivityFilterBuilder WithOptions(IEnumerable<object> values);

        IActivityFilterBuilder WithValues(IEnumerable<object> values);
    }
}
