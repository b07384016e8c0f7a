/*
 * Flags enum in which each relation owns one bit, from 2 up to 4194304, so values can be combined;
 * for example, EqualTo | NotEqualTo is 6. No member has the value 0 or 1, so default(Relations)
 * names no relation.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Models
{
    [Flags]
    public enum Relations
    {
        EqualTo = 2,
        NotEqualTo = 4,
        LessThan = 8,
        LessThanOrEqualTo = 16,
        GreaterThan = 32,
        GreaterThanOrEqualTo = 64,
        Before = 128,
        After = 256,
        Matches = 512,
        DoesNotMatch = 1024,
        StartsWith = 2048,
        EndsWith = 4096,
        Contains = 8192,
        DoesNotContain = 16384,
        IsEmpty = 32768,
        IsNotEmpty = 65536,
        IsNull = 131072,
        IsNotNull = 262144,
        Like = 524288,
        NotLike = 1048576,
        IsOneOf = 2097152,
        IsNotOneOf = 4194304,
    }
}
