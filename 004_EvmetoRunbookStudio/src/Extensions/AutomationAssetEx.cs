/*
 * Extension helpers over automation assets. They infer a variable's value type, forward runbook
 * state and type questions to their enums, sort entities by name, and fold many entities' sync
 * states into one summary status.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Extensions;

public static class AutomationAssetEx
{
    public static Type? GetDataType(this AutomationVariable variableAsset)
    {
        // Encrypted variables report string without reading Value.
        if (variableAsset.IsEncrypted)
        {
            return typeof(string);
        }

        // A value that FromJsonString turns into null gives a null type rather than object.
        var value = variableAsset.Value.FromJsonString();
        if (value is null)
        {
            return null;
        }

        if (value is int)
        {
            return typeof(int);
        }

        return value.GetType();
    }

    public static bool IsDraftVersionAvailable(this AutomationRunbook runbookAsset)
    {
        EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

        return runbookAsset.State.IsDraftVersionAvailable();
    }

    public static bool IsGraphical(this AutomationRunbook runbookAsset)
    {
        EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

        return runbookAsset.RunbookType.IsGraphical();
    }

    public static bool IsPublishishedVersionAvailable(this AutomationRunbook runbookAsset)
    {
        EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

        return runbookAsset.State.IsPublishedVersionAvailable();
    }

    public static bool IsScripted(this AutomationRunbook runbookAsset)
    {
        EnsureArg.IsNotNull(runbookAsset, nameof(runbookAsset));

        return runbookAsset.RunbookType.IsScripted();
    }

    /// <summary>
    /// This method has no this modifier, so it is called as a static method. The sort is deferred
    /// and compares Name with the default string comparer.
    /// </summary>
    public static IEnumerable<T> OrderByName<T>(IEnumerable<T> source) where T : AzureEntity
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return source.OrderBy(x => x.Name);
    }

    public static SyncStatus ResourceStatus(this IEnumerable<AzureEntity> resources)
    {
        var resourceStatusGrouping = (from resource in resources
                                      group resource by resource.SyncStatus
            into statusGroup
                                      select statusGroup).ToList();

        // Statuses are checked in the priority order error, conflict, changed on-prem, so the
        // worst one present wins. For example, a mix of a conflict and an error yields
        // UploadError, and an empty sequence yields Synchronized.
        if (resourceStatusGrouping.Any(x => x.Key.IsError()))
        {
            return SyncStatus.UploadError;
        }

        if (resourceStatusGrouping.Any(x => x.Key.IsConflict()))
        {
            return SyncStatus.UpdateConflict;
        }

        if (resourceStatusGrouping.Any(x => x.Key.IsChangedOnPrem()))
        {
            return SyncStatus.ModifiedOnPrem;
        }

        return SyncStatus.Synchronized;
    }
}
