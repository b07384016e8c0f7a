// Stands in for Splat.NLog's UseNLogWithWrappingFullLogger: registers a Splat log manager whose
// loggers write to the NLog logger named after the logging type.
namespace Splat.NLog;

public static class MutableDependencyResolverExtensions
{
    public static void UseNLogWithWrappingFullLogger(this IMutableDependencyResolver instance)
    {
        ArgumentNullException.ThrowIfNull(instance);
        var manager = new FuncLogManager(type => new WrappingFullLogger(new NLogLogger(global::NLog.LogManager.GetLogger(type.FullName ?? type.Name))));
        instance.RegisterConstant(manager, typeof(ILogManager));
    }
}
