using System;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// Name of an activity parameter; the key of an invocation's parameter values. Parameter
    /// names compare without regard to case, as PowerShell matches them.
    /// </summary>
    public readonly struct ParameterName : IEquatable<ParameterName>
    {
        private readonly string _name;

        public ParameterName(string name)
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public static implicit operator ParameterName(string name) => new ParameterName(name);

        public bool Equals(ParameterName other) => string.Equals(_name, other._name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is ParameterName other && Equals(other);

        public override int GetHashCode() => _name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_name);

        public override string ToString() => _name ?? string.Empty;
    }
}
