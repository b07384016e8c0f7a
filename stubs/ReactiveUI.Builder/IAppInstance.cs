// Stands in for Splat.Builder's IAppInstance (Splat newer than 15.1.1): the built app's resolver.
namespace Splat.Builder;

public interface IAppInstance
{
    IReadonlyDependencyResolver Current { get; }
}
