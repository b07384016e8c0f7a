using System;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// The comparisons a smart filter offers, as bit flags; each value is the same bit as the
    /// Runbook Studio relation of the same name.
    /// </summary>
    [Flags]
    public enum FilterOperator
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
