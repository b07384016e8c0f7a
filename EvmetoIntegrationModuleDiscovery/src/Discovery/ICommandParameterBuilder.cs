/*
 * Each To method completes one parameter's mapping and returns the ICommandActivityBuilder for the
 * next SetParameter. UsingTag returns this same builder, so it comes before the To call.
 */
using System;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Says where the value of one command parameter comes from.
    /// </summary>
    public interface ICommandParameterBuilder
    {
        ICommandActivityBuilder ToParameter(string name);

        ICommandActivityBuilder ToParameter(string name, IFormatProvider formatProvider);

        ICommandActivityBuilder ToConstantValue(object value);

        ICommandActivityBuilder ToPowerShellExpression(string expression);

        ICommandActivityBuilder ToFilterExpression(IFormatProvider formatProvider);

        ICommandActivityBuilder ToHashTableExpression(IFormatProvider formatProvider);

        ICommandParameterBuilder UsingTag(string name);
    }
}
