using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Models.Extensions
{
    /// <summary>
    /// Groups of sync states, for rolling child states up into a parent's.
    /// </summary>
    public static class SyncStatusExtensions
    {
        /// <summary>
        /// Created, modified or deleted on this device and not yet in Azure.
        /// </summary>
        public static bool IsChangedOnPrem(this SyncStatus value) =>
            value is SyncStatus.CreatedOnPrem or SyncStatus.ModifiedOnPrem or SyncStatus.DeletedOnPrem;

        /// <summary>
        /// One of the three states that ask the user to resolve a clash between device and Azure.
        /// </summary>
        public static bool IsConflict(this SyncStatus value) =>
            value is SyncStatus.UpdateConflict or SyncStatus.DeletedInCloudConflict or SyncStatus.DeletedOnPremConflict;

        public static bool IsError(this SyncStatus value) =>
            value is SyncStatus.UploadError or SyncStatus.DownloadError;

        /// <summary>
        /// Neither an error nor a conflict, so the entity can be acted on in Azure.
        /// </summary>
        public static bool IsValid(this SyncStatus value) => !value.IsError() && !value.IsConflict();
    }
}
