// Stands in for ReactiveUI.WPF's WithWpf builder call (ReactiveUI newer than 20.1.1): registers the
// WPF activation, dependency-property observation and automatic item template with Splat, and makes
// the WPF dispatcher ReactiveUI's main-thread scheduler (left alone inside a unit-test runner, as
// ReactiveUI does).
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Builder;

public static class WpfBuilderMixins
{
    public static ReactiveUIBuilder WithWpf(this ReactiveUIBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        Locator.CurrentMutable.RegisterConstant(new Wpf.WpfActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        Locator.CurrentMutable.RegisterConstant(new Wpf.DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        Locator.CurrentMutable.RegisterConstant(new AutoDataTemplateBindingHook(), typeof(IPropertyBindingHook));

        if (!ModeDetector.InUnitTestRunner())
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(new DispatcherSynchronizationContext(dispatcher));
        }

        return builder;
    }
}
