using System.Runtime.CompilerServices;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Lets the clients await two tasks at once as a tuple, e.g.
/// <c>var (a, b) = await (GetAAsync(), GetBAsync()).ConfigureAwait(false);</c>. Both tasks run
/// together; the first fault is thrown once both have finished.
/// </summary>
internal static class TaskTupleExtensions
{
    public static ConfiguredTaskAwaitable<(T1, T2)> ConfigureAwait<T1, T2>(this (Task<T1>, Task<T2>) tasks, bool continueOnCapturedContext)
    {
        return WhenAll(tasks).ConfigureAwait(continueOnCapturedContext);
    }

    private static async Task<(T1, T2)> WhenAll<T1, T2>((Task<T1> First, Task<T2> Second) tasks)
    {
        await Task.WhenAll(tasks.First, tasks.Second).ConfigureAwait(false);
        return (tasks.First.Result, tasks.Second.Result);
    }
}
