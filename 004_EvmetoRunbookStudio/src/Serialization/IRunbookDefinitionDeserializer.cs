/*
 * Turns string content into a graphical or a scripted runbook model, one method each.
 */
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    public interface IRunbookDefinitionDeserializer
    {
        IGraphicalRunbook DeserializeGraphicalRunbook(string content);
        IScriptedRunbook DeserializeScriptedRunbook(string content);
    }
}
