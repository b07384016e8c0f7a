// Stands in for ReactiveUI's RxSchedulers (newer than 20.1.1): the schedulers are RxApp's.
using System.Reactive.Concurrency;

namespace ReactiveUI;

public static class RxSchedulers
{
    public static IScheduler MainThreadScheduler => RxApp.MainThreadScheduler;

    public static IScheduler TaskpoolScheduler => RxApp.TaskpoolScheduler;
}
