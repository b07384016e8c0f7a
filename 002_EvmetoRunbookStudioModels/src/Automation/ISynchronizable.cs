/*
 * Contract for objects that carry a synchronization status and a message describing it.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{
    public interface ISynchronizable
    {
        SyncStatus SyncStatus { get; set; }

        string StatusMessage { get; set; }
    }
}
