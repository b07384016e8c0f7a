/*
 * Checks that a second guard sees it is not the first instance and hands its arguments to the
 * first guard's listener.
 */
using Evmeto.RunbookStudio.Helpers;
using Xunit;

namespace Evmeto.RunbookStudio.Tests.Startup;

public class SingleInstanceTests
{
    [Fact]
    public void SecondLaunch_HandsItsFileToTheRunningInstance()
    {
        using var first = new SingleInstanceGuard();
        var received = new TaskCompletionSource<string[]>();
        first.ListenForActivationRequests(args => received.TrySetResult(args));

        using (var second = new SingleInstanceGuard())
        {
            Assert.True(first.IsFirstInstance);
            Assert.False(second.IsFirstInstance);

            // The empty argument doesn't reach the first instance; only the non-empty ones arrive,
            // in order.
            second.SignalRunningInstance([@"C:\Runbooks\Backup.runbook", "", "--verbose"]);
        }

        // Waited for on this thread: the first guard releases its mutex where it took it.
        Assert.True(received.Task.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal([@"C:\Runbooks\Backup.runbook", "--verbose"], received.Task.Result);
    }
}
