// Stands in for Splat.NLog's NLogLogger: a Splat ILogger that writes to an NLog logger.
namespace Splat.NLog;

public sealed class NLogLogger : ILogger
{
    private readonly global::NLog.Logger _logger;

    public NLogLogger(global::NLog.Logger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public LogLevel Level =>
        _logger.IsDebugEnabled ? LogLevel.Debug
        : _logger.IsInfoEnabled ? LogLevel.Info
        : _logger.IsWarnEnabled ? LogLevel.Warn
        : _logger.IsErrorEnabled ? LogLevel.Error
        : LogLevel.Fatal;

    public void Write(string message, LogLevel logLevel) => _logger.Log(ToNLog(logLevel), message);

    public void Write(Exception exception, string message, LogLevel logLevel) => _logger.Log(ToNLog(logLevel), exception, message);

    public void Write(string message, Type type, LogLevel logLevel) => Write(message, logLevel);

    public void Write(Exception exception, string message, Type type, LogLevel logLevel) => Write(exception, message, logLevel);

    private static global::NLog.LogLevel ToNLog(LogLevel level) => level switch
    {
        LogLevel.Debug => global::NLog.LogLevel.Debug,
        LogLevel.Info => global::NLog.LogLevel.Info,
        LogLevel.Warn => global::NLog.LogLevel.Warn,
        LogLevel.Error => global::NLog.LogLevel.Error,
        _ => global::NLog.LogLevel.Fatal,
    };
}
