/*
 * Abstract base for entities identified by a resource id, adding a name and an integer key to the
 * inherited synchronization status.
 */
using System.ComponentModel.DataAnnotations;

namespace Evmeto.RunbookStudio.Models.Automation
{
    public abstract class AzureEntity : SynchronizedObject
    {
        [MaxLength(1024)]
        public required string ResourceId { get; set; } = string.Empty;
        protected AzureEntity(string name)
        {
            ArgumentNullException.ThrowIfNull(name);
            Name = name;
        }

        /// <summary>
        /// Copies only Name and ResourceId, so Id, SyncStatus and StatusMessage start at their
        /// defaults.
        /// </summary>
        protected AzureEntity(AzureEntity other)
        {
            ArgumentNullException.ThrowIfNull(other);

            Name = other.Name;
            ResourceId = other.ResourceId;
        }

        public int Id { get; set; }

        [MaxLength(128)]
        public string Name { get; set; }

        /// <summary>
        /// Text form is the resource id, not the name.
        /// </summary>
        public override string ToString() => ResourceId;
    }
}
