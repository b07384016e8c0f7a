namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// Base of every resource that belongs to an automation account. AccountId is the foreign key
    /// to Account; the cloud times are those Azure reports, LastModifiedOn is the local change time.
    /// </summary>
    public abstract class AutomationEntity : AzureEntity
    {
        protected AutomationEntity(string name)
            : base(name)
        {
        }

        public AutomationAccount Account { get; set; } = null!;

        public int AccountId { get; set; }

        public DateTimeOffset? CloudCreatedOn { get; set; }

        public DateTimeOffset? CloudLastModifiedOn { get; set; }

        public string Description { get; set; } = string.Empty;

        public DateTimeOffset? LastModifiedOn { get; set; }

        /// <summary>
        /// A resource deleted on this device stays in the database until the deletion reaches
        /// Azure, but is no longer shown or offered.
        /// </summary>
        public bool IsAvailable() => SyncStatus != SyncStatus.DeletedOnPrem;

        /// <summary>
        /// A resource that Azure does not know yet stays CreatedOnPrem; any other becomes
        /// ModifiedOnPrem.
        /// </summary>
        public void MarkAsModifiedOnPrem()
        {
            if (SyncStatus != SyncStatus.CreatedOnPrem)
            {
                SyncStatus = SyncStatus.ModifiedOnPrem;
            }

            LastModifiedOn = DateTimeOffset.UtcNow;
        }

        public void MarkAsRemovedOnPremises()
        {
            SyncStatus = SyncStatus.DeletedOnPrem;
            LastModifiedOn = DateTimeOffset.UtcNow;
        }
    }
}
