/*
 * Writes each error message of a FluentResults Result as a Splat warning; a result without errors
 * logs nothing.
 */
using FluentResults;
using Splat;

namespace Evmeto.RunbookStudio.Database;

public static class EnableLoggerExtensions
{
    public static void LogErrorsAsWarnings(this IEnableLogger logger, Result result)
    {
        foreach (var error in result.Errors)
        {
            logger.Log().Warn(error.Message);
        }
    }
}
