/*
 * Immutable name and value tag with value equality: two tags are equal when both strings match,
 * and the hash uses the same pair.
 */
using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Automation
{
    public sealed class RunbookTag : IEquatable<RunbookTag>
    {
        public RunbookTag(string name, string value)
        {
            // A null name or value throws here, so equality and hashing never see null strings,
            // though empty strings are accepted.
            Name = Ensure.String.IsNotNull(name);
            Value = Ensure.String.IsNotNull(value);
        }

        public string Name { get; }
        public string Value { get; }

        /// <summary>
        /// Enables positional deconstruction, for example var (name, value) = tag.
        /// </summary>
        public void Deconstruct(out string name, out string value)
        {
            name = Name;
            value = Value;
        }

        public bool Equals(RunbookTag? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Uses ordinal, case-sensitive comparison, so tags named Env and env are different.
            return Name == other.Name && Value == other.Value;
        }

        public override bool Equals(object? obj) => ReferenceEquals(this, obj) || obj is RunbookTag other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Name, Value);

        /// <summary>
        /// Static object.Equals treats two nulls as equal and one null as unequal, and otherwise
        /// calls the override above.
        /// </summary>
        public static bool operator ==(RunbookTag? left, RunbookTag? right) => Equals(left, right);

        public static bool operator !=(RunbookTag? left, RunbookTag? right) => !Equals(left, right);

        /// <summary>
        /// For example, Name env and Value prod give "env : prod".
        /// </summary>
        public override string ToString() => $"{Name} : {Value}";
    }
}
