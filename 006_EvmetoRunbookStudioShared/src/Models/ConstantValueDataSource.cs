using System;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// A fixed value given directly on a parameter, together with its .NET type name.
    /// </summary>
    public sealed class ConstantValueDataSource : IDataSource
    {
        /// <summary>
        ///     Default constructor
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="typeName"></param>
        [JsonConstructor]
        public ConstantValueDataSource(object value = null, string typeName = null)
        {
            Value = value;
            // With no explicit type name, the runtime type of the value is used, for example
            // "System.Int32" for 5. A null value leaves the type name null.
            TypeName = typeName ?? value?.GetType().FullName;
        }

        /// <summary>
        ///     Copy constructor
        /// </summary>
        /// <param name="other">Source object.</param>
        public ConstantValueDataSource(ConstantValueDataSource other)
        {
            // The value is copied by reference, so a mutable value is shared with the source.
            Value = other.Value;
            TypeName = other.TypeName;
        }

        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName { get; set; }

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <exception cref="ArgumentNullException"><paramref name="visitor" /> is <c>null</c>.</exception>
        public void Accept(IDataSourceVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Executes the specified <paramref name="visitor" /> passthrough the underlying type.
        /// </summary>
        /// <typeparam name="T">The data type the visitor returns.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"><paramref name="visitor" /> is <c>null</c>.</exception>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Null, or a value whose text is empty, shows as needing configuration.
            if (Value == null || Value.ToString().IsNullOrEmpty())
            {
                return "Must Configure (Constant value)";
            }

            Type dataType = Value.GetType();

            // DateTimeOffset and TimeSpan are checked first because GetTypeCode gives Object for
            // them. They are quoted in round-trip and constant formats.
            if (dataType == typeof(DateTimeOffset))
            {
                return string.Format("\'{0:O}\'  (Constant value)", Value);
            }

            if (dataType == typeof(TimeSpan))
            {
                return string.Format("\'{0:c}\'  (Constant value)", Value);
            }

            switch (Type.GetTypeCode(dataType))
            {
                case TypeCode.Single:
                case TypeCode.Double:
                    // "R" keeps every digit of a floating-point value in the display.
                    return string.Format("{0:R} (Constant value)", Value);

                case TypeCode.DateTime:
                    // "u" shows a DateTime in sortable universal form, for example "2000-01-02
                    // 03:04:05Z".
                    return string.Format("{0:u} (Constant value)", Value);

                default:
                    return string.Format("{0} (Constant value)", Value);
            }
        }
    }
}
