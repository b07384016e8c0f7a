/*
 * Adds one-line Rx operators that map a stream of bools, strings, ints or references to a bool or
 * Unit stream, or drop values from a bool or string stream. Each one wraps a single Select or
 * Where, so the source's completion and errors pass straight through.
 */
using System.Reactive;
using System;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Common.Extensions;

public static class ObservableExtensions
{
    public static IObservable<bool> SelectInverse(this IObservable<bool> observable)
    {
        return observable.Select(x => !x);
    }

    public static IObservable<bool> SelectNotNull<T>(this IObservable<T> observable) where T : class
    {
        return observable.Select(item => item != null);
    }
    public static IObservable<bool> SelectNotNullOrEmpty(this IObservable<string> observable)
    {
        // IsNotNullOrEmpty is an extension method, so a null item is passed to it as the receiver
        // instead of failing at this call.
        return observable.Select(item => item.IsNotNullOrEmpty());
    }

    public static IObservable<bool> SelectNotZero(this IObservable<int> observable)
    {
        return observable.Select(x => x != 0);
    }

    public static IObservable<Unit> SelectUnit<T>(this IObservable<T> observable)
    {
        return observable.Select(_ => Unit.Default);
    }

    public static IObservable<bool> WhereFalse(this IObservable<bool> observable)
    {
        return observable.Where(x => !x);
    }

    public static IObservable<string> WhereNotNullOrEmpty(this IObservable<string> observable)
    {
        return observable.Where(x => x.IsNotNullOrEmpty());
    }

    public static IObservable<bool> WhereTrue(this IObservable<bool> observable)
    {
        return observable.Where(x => x);
    }
}
