// Stands in for ReactiveUI.Builder's RxAppBuilder and its builder (ReactiveUI newer than 20.1.1):
// each call registers with 20.1.1's Splat locator what it names.
using System.Reflection;
using Splat;
using Splat.Builder;

namespace ReactiveUI.Builder;

public static class RxAppBuilder
{
    public static ReactiveUIBuilder CreateReactiveUIBuilder() => new();
}

public sealed class ReactiveUIBuilder
{
    internal ReactiveUIBuilder()
    {
    }

    public ReactiveUIBuilder WithConverter(IBindingTypeConverter converter)
    {
        ArgumentNullException.ThrowIfNull(converter);
        Locator.CurrentMutable.RegisterConstant(converter, typeof(IBindingTypeConverter));
        return this;
    }

    public ReactiveUIBuilder WithViewsFromAssembly(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        Locator.CurrentMutable.RegisterViewsForViewModels(assembly);
        return this;
    }

    public IAppInstance BuildApp() => new AppInstance();

    private sealed class AppInstance : IAppInstance
    {
        public IReadonlyDependencyResolver Current => Locator.Current;
    }
}
