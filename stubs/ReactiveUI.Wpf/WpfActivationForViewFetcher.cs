// Stands in for ReactiveUI.WPF's activation of views: a FrameworkElement is active from Loaded to
// Unloaded (a Window also until Closed), which is when ReactiveUI runs its WhenActivated blocks.
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf;

public sealed class WpfActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
        if (view is not FrameworkElement element)
        {
            return Observable.Return(false);
        }

        var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
        var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
        var activation = loaded.Merge(unloaded);

        if (element is Window window)
        {
            activation = activation.Merge(Observable.FromEventPattern(h => window.Closed += h, h => window.Closed -= h).Select(_ => false));
        }

        return activation.StartWith(element.IsLoaded).DistinctUntilChanged();
    }
}
