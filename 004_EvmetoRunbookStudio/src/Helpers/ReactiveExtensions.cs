/*
 * Rx and ReactiveUI helpers that move notifications onto the main-thread scheduler, attach error
 * handlers to commands, repeat a sequence with a pause between runs, and throttle bursts of user
 * input.
 */
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using EnsureThat;

namespace Evmeto.RunbookStudio.Helpers;

public static class ReactiveExtensions
{
    public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
    {
        Ensure.Any.IsNotNull(source);

        return source.ObserveOn(RxSchedulers.MainThreadScheduler);
    }

    public static ReactiveCommand<TParam, TResult> OnError<TParam, TResult>(this ReactiveCommand<TParam, TResult> command, Action<Exception> onError)
    {
        Ensure.Any.IsNotNull(command);

        // The subscription is not kept, so the handler stays attached for as long as the command
        // lives.
        command.ThrownExceptions.Subscribe(onError);

        return command;
    }

    public static IObservable<T> RepeatAfterDelay<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
    {
        // The empty sequence completes after dueTime without emitting any values. Appended to the
        // source and repeated, it makes each resubscription wait dueTime after the source
        // completes. An error ends the repetition.
        var emptyWithDelay = Observable.Empty<T>().Delay(dueTime, scheduler);

        return source.Concat(emptyWithDelay).Repeat();
    }

    public static IObservable<T> RepeatAfterDelay<T>(this IObservable<T> source, TimeSpan dueTime)
    {
        var emptyWithDelay = Observable.Empty<T>().Delay(dueTime);

        return source.Concat(emptyWithDelay).Repeat();
    }

    public static IObservable<T> CatchOn<T>(this IObservable<T> source, IScheduler scheduler)
    {
        // An error is rethrown from the given scheduler, so subscribers see it on that scheduler.
        return source.Catch<T, Exception>(ex => Observable.Throw<T>(ex).ObserveOn(scheduler));
    }

    public static IObservable<TSource> ThrottleUserInput<TSource>(this IObservable<TSource> source, TimeSpan? dueTime = null)
    {
        // Only the latest value is passed on, once dueTime has gone by with no new value. The
        // default wait is 250 ms.
        return source.Throttle(dueTime ?? TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler);
    }
}
