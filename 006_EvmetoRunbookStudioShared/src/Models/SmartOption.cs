/*
 * A value with a display label whose identity is its Value alone. Equality, hashing and the == and
 * != operators ignore DisplayName, so two options with the same Value but different labels are
 * equal.
 */
using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class SmartOption : IEquatable<SmartOption>
    {
        public SmartOption(SmartOption other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            Value = other.Value;
            DisplayName = other.DisplayName;
        }

        [JsonConstructor]
        public SmartOption(string value, string displayName = null)
        {
            Value = value;
            DisplayName = displayName ?? Value;
        }

        public SmartOption()
        {
            Value = string.Empty;
            DisplayName = string.Empty;
        }

        public string Value { get; set; }

        public string DisplayName { get; set; }

        public bool Equals(SmartOption other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // string.Equals compares ordinally and case-sensitively, so "a" and "A" are different
            // options.
            return Value.Equals(other.Value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            return Equals(obj as SmartOption);
        }

        public override int GetHashCode()
        {
            // The hash uses only Value, which keeps it consistent with Equals.
            return Value.GetHashCode() * 397;
        }

        public static bool operator ==(SmartOption left, SmartOption right)
        {
            // object.Equals handles nulls first: two nulls are equal and one null is not;
            // otherwise it calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(SmartOption left, SmartOption right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Returns DisplayName (Value) normally, just DisplayName if Value == DisplayName
        /// (e.g. with enum types)
        /// </summary>
        public override string ToString()
        {
            // Example: Value "1" and DisplayName "One" give "One (1)", while Value and DisplayName
            // both "Red" give "Red".
            return !Value.Equals(DisplayName, StringComparison.Ordinal) 
                ? $"{DisplayName} ({Value})" 
                : DisplayName;
        }
    }
}
