using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Data source for a custom PowerShell expression.
    /// </summary>
    public sealed class PowerShellExpressionDataSource : IDataSource
    {
        [JsonConstructor]
        public PowerShellExpressionDataSource(string expression = null)
        {
            // A null expression is stored as an empty string, so Expression is not null after this
            // constructor.
            Expression = expression ?? string.Empty;
        }

        public PowerShellExpressionDataSource(PowerShellExpressionDataSource other)
        {
            // No null check here, unlike the other copy constructors; a null argument throws
            // NullReferenceException.
            Expression = other.Expression;
        }

        /// <summary>
        /// Type of the expression. This value is always typed as String.
        /// </summary>
        public string TypeName
        {
            // Fixed to System.String whatever the expression evaluates to.
            get
            {
                return typeof(string).FullName;
            }
        }

        /// <summary>
        /// PowerShell expression
        /// </summary>
        public string Expression { get; set; }

        /// <summary>
        /// Performs the Visitor pattern for IDataSource.
        /// </summary>
        /// <param name="visitor">The visitor</param>
        public void Accept(IDataSourceVisitor visitor)
        {
            // Double dispatch: the visitor's overload for this concrete type is chosen at compile
            // time by passing this.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Performs the Visitor pattern for IDataSource, forwarding the call to
        /// IDataSourceVisitor(T).Visit.
        /// </summary>
        /// <typeparam name="T">The visitor method return type</typeparam>
        /// <param name="visitor">The visitor</param>
        /// <returns>Visitor result</returns>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a string containing a descriptive name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The expression text is left out of the display name, so every expression data source
            // shows the same label.
            return "(PowerShell expression)";
        }
    }
}
