// Stands in for the DisposeWith of System.Reactive.Disposables.Fluent (ReactiveUI newer than
// 20.1.1). CompositeDisposable is an ICollection<IDisposable>, so files that also import 20.1.1's
// System.Reactive.Disposables.DisposeWith(CompositeDisposable) still bind to that one.
namespace System.Reactive.Disposables.Fluent;

public static class DisposableFluentMixins
{
    public static T DisposeWith<T>(this T item, ICollection<IDisposable> disposables)
        where T : IDisposable
    {
        ArgumentNullException.ThrowIfNull(disposables);
        disposables.Add(item);
        return item;
    }
}
