/*
 * Reduces a set of resource statuses to one by fixed priority: any error gives UploadError, else
 * any conflict gives UpdateConflict, else any on-prem change gives ModifiedOnPrem, else
 * Synchronized.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public static class ResourceViewModelMixins
{
    /// <summary>
    /// Gets the status of top-level resource based on status of child resources
    /// </summary>
    public static SyncStatus ResourceStatus(this IEnumerable<ResourceViewModel> resources)
    {
        Ensure.Any.IsNotNull(resources);
        // Grouping keeps one entry per distinct status; an empty input has no groups and so yields
        // Synchronized.
        List<IGrouping<SyncStatus, ResourceViewModel>> statuses = resources.ToList().GroupBy(x => x.SyncStatus).ToList();
        // For example, children with Synchronized, UpdateConflict and ModifiedOnPrem give
        // UpdateConflict.
        if (statuses.Any(x => x.Key.IsError()))
            return SyncStatus.UploadError;
        if (statuses.Any(x => x.Key.IsConflict()))
            return SyncStatus.UpdateConflict;
        if (statuses.Any(x => x.Key.IsChangedOnPrem()))
            return SyncStatus.ModifiedOnPrem;

        return SyncStatus.Synchronized;
    }
}
