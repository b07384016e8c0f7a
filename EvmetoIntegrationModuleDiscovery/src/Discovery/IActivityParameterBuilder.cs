/*
 * Fluent builder for one parameter, returned by IDesignContext.AddParameter. The Is and Allow
 * switches default to true, so IsMandatory() alone turns the flag on and false must be passed to
 * turn it off. WithOption returns an IOptionBuilder, whose methods never return to this builder,
 * so option calls go last in a chain.
 */
using System;
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Discovery
{
    public interface IActivityParameterBuilder
    {
        IActivityParameterBuilder AllowEmptyString(bool value = true);

        IActivityParameterBuilder AllowNull(bool value = true);

        IActivityParameterBuilder IsDynamic(bool value = true);

        IActivityParameterBuilder IsMandatory(bool value = true);

        IActivityParameterBuilder IsSecure(bool value = true);

        IActivityParameterBuilder WithDataType(Type type);

        IActivityParameterBuilder WithDefaultValue(object value);

        IActivityParameterBuilder WithDescription(string value);

        IActivityParameterBuilder WithDisplayName(string value);

        IOptionBuilder WithOption(object value);

        IActivityParameterBuilder WithOptions(params object[] values);

        IActivityParameterBuilder WithOptions(IEnumerable<object> values);

        IActivityParameterBuilder WithValues(params object[] values);

        IActivityParameterBuilder WithValues(IEnumerable<object> values);

        IActivityParameterBuilder WithTag(string value);
    }
}
