/*
 * Synchronization states between the local and cloud copies of a resource, each with readable
 * Description text.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Models.Automation
{

    public enum SyncStatus
    {
        /// <summary>
        /// Zero is Synchronized, so an object whose SyncStatus is never set counts as in sync.
        /// </summary>
        [Description("Available on this device and Azure")]
        Synchronized = 0,
        [Description("Available on this device")]
        CreatedOnPrem = 1,
        [Description("Modified on this device")]
        ModifiedOnPrem = 2,
        [Description("Deleted on this device")]
        DeletedOnPrem = 3,
        [Description("Modified in Azure")]
        ModifiedInCloud = 4,
        /// <summary>
        /// Values 5 to 7 are conflicts that need a decision, and 8 and 9 record failed transfers in
        /// each direction.
        /// </summary>
        [Description("Edited on this device and Azure. Please resolve.")]
        UpdateConflict = 5,
        [Description("Modified on this device and deleted in Azure. Please resolve.")]
        DeletedInCloudConflict = 6,
        [Description("Deleted on this device and modified in Azure. Please resolve.")]
        DeletedOnPremConflict = 7,
        [Description("Failed to upload resource to Azure.")]
        UploadError = 8,
        [Description("Failed to download resource from Azure")]
        DownloadError = 9,
        [Description("Synchronization status is pending")]
        Pending = 10
    }
}
