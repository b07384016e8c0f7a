using Xunit;

namespace Evmeto.RunbookStudio.Tests;

/// <summary>
/// Waits for what the program sets on another thread: the condition is read again every 100 ms,
/// for 10 s at most, as a subscription to its changes may come after the change.
/// </summary>
internal static class Wait
{
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(condition());
    }
}
