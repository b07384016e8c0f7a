using System;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Each value is recomputed from the current UTC time on every read, so two reads can differ by a
/// minute.
/// </summary>
public static class Limits
{
    /// <summary>The earliest time a webhook can be set to expire</summary>
    public static DateTimeOffset MinWebhookExpiryTime => DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(10);

    /// <summary>The latest time a webhook can be set to expire</summary>
    public static DateTimeOffset MaxWebhookExpiryTime => DateTimeOffset.UtcNow.ToNearestMinute().AddYears(10).AddDays(-1);

    /// <summary>The earliest time a schedule can start</summary>
    public static DateTimeOffset MinScheduleStartTime => DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(15);
}
