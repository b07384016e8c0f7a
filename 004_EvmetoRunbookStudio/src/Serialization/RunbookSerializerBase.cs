/*
 * Sets the contract each runbook format implements: subclasses supply synchronous Deserialize and
 * Serialize, and the async variants run those on the thread pool through Task.Run.
 */
using System;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    public abstract class RunbookSerializerBase
    {
        public abstract IRunbook Deserialize(string content);

        public async Task<IRunbook> DeserializeAsync(string content)
        {
            return await Task.Run(() => Deserialize(content)).ConfigureAwait(false);
        }

        public abstract string Serialize(IRunbook runbook);

        public async Task<string> SerializeAsync(IRunbook runbook)
        {
            return await Task.Run(() => Serialize(runbook)).ConfigureAwait(false);
        }
    }
}
