// Stands in for ReactiveUI.WPF's WpfViewForMixins.WhenActivated: hands on to ReactiveUI 20.1.1's
// ViewForMixins.WhenActivated, which the WPF activation fetcher drives.
namespace ReactiveUI;

public static class WpfViewForMixins
{
    public static IDisposable WhenActivated<TView>(TView view, Action<Action<IDisposable>> block)
        where TView : IActivatableView =>
        view is IViewFor viewFor ? view.WhenActivated(block, viewFor) : view.WhenActivated(block);
}
