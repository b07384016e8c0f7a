/*
 * Helpers for FluentResults. One joins error messages with single spaces; the other puts a context
 * message in front of a failed result.
 */
using System.Collections.Generic;
using FluentResults;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class FluentResultExtensions
    {
        public static string ToString(IEnumerable<Error> errors)
        {
            return string.Join(" ", errors.Select(e => e.Message));
        }

        public static Result AddErrorContext(this Result result, string message)
        {
            if (!result.IsSuccess)
            {
                // Merging with Fail(message) first places the context error ahead of the original
                // errors.
                return Result.Merge(Result.Fail(message), result);
            }

            return result;
        }
    }
}
