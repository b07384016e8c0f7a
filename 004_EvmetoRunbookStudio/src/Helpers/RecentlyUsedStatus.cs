using System.ComponentModel;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Recently used bands used for grouping in the recently used runbooks grid.
    /// 
    /// Note that these bands should be ordered from most to least recent, as this is also the order used to sort asset groups in the 'recently used' runbooks grid.
    /// </summary>
    public enum RecentlyUsedStatus
    {
        /// <summary>
        /// Values rise from most to least recent, so sorting groups by the numeric value yields the
        /// display order; inserting a band means renumbering the later ones.
        /// </summary>
        [Description("Pinned")]
        Pinned = 0,
        [Description("Today")]
        Today = 1,
        [Description("Yesterday")]
        Yesterday = 2,
        [Description("This Week")]
        ThisWeek = 3,
        [Description("Last Week")]
        LastWeek = 4,
        [Description("This Month")]
        ThisMonth = 5,
        [Description("Last Month")]
        LastMonth = 6,
        /// <summary>
        /// The Description text is the group caption shown in the grid.
        /// </summary>
        [Description("Older")]
        Older = 7
    }
}
