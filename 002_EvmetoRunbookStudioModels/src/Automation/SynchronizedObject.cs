/*
 * Base class that gives an object a sync status and a status message capped at 256 characters;
 * because the status default is zero, new objects start as Synchronized.
 */
using System.ComponentModel.DataAnnotations;

namespace Evmeto.RunbookStudio.Models.Automation
{
    public abstract class SynchronizedObject : ISynchronizable
    {
        public SyncStatus SyncStatus { get; set; }

        [MaxLength(256)]
        public string StatusMessage { get; set; } = string.Empty;
    }
}
