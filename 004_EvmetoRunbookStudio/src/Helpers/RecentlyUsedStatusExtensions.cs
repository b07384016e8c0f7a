/*
 * Sorts a date into a recency band: the first band that matches, checked from Today through
 * LastMonth, is returned, and anything else counts as Older.
 */
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Helpers;

public static class RecentlyUsedStatusExtensions
{
    public static RecentlyUsedStatus GetRecentlyUsedStatus(this DateTimeOffset? date)
    {
        // A null date counts as Older.
        return date?.GetRecentlyUsedStatus() ?? RecentlyUsedStatus.Older;
    }

    public static RecentlyUsedStatus GetRecentlyUsedStatus(this DateTimeOffset date)
    {
        // The order matters because the bands overlap. A date from today is also this week and
        // this month, so the earlier checks must win.
        if (date.IsToday())
        {
            return RecentlyUsedStatus.Today;
        }

        if (date.IsYesterday())
        {
            return RecentlyUsedStatus.Yesterday;
        }

        if (date.IsThisWeek())
        {
            return RecentlyUsedStatus.ThisWeek;
        }

        if (date.IsLastWeek())
        {
            return RecentlyUsedStatus.LastWeek;
        }

        if (date.IsThisMonth())
        {
            return RecentlyUsedStatus.ThisMonth;
        }

        if (date.IsLastMonth())
        {
            return RecentlyUsedStatus.LastMonth;
        }

        return RecentlyUsedStatus.Older;
    }
}
