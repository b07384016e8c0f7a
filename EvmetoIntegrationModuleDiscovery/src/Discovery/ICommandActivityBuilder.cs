/*
 * Returned by IFinalizeContext.UseParameterSet; each SetParameter call maps one command parameter
 * by name.
 */
namespace Evmeto.IntegrationModule.Discovery
{
    public interface ICommandActivityBuilder
    {
        ICommandParameterBuilder SetParameter(string name);
    }
}
