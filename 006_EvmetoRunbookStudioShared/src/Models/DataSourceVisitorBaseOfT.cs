/*
 * Gives a default for each of the Visit overloads here, so a derived visitor overrides only the
 * source kinds it handles and the rest yield default(T).
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Every overload returns default(T), so unhandled source kinds give null, 0 or false.
    /// </summary>
    public abstract class DataSourceVisitorBase<T> : IDataSourceVisitor<T>
    {
        /// <inheritdoc />
        public virtual T Visit(ConnectionAssetDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(ConstantValueDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(CredentialAssetDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(CertificateAssetDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(EmptyStringConstantValueDataSource dataSource)
        {
            // The empty-string and null constant kinds have their own overloads, separate from
            // ConstantValueDataSource, so a visitor that handles constants should override these
            // as well.
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(NullConstantValueDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(RunbookParameterDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(PowerShellExpressionDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(VariableAssetDataSource dataSource)
        {
            return default(T);
            
        }

        /// <inheritdoc />
        public virtual T Visit(NullDataSource dataSource)
        {
            // NullDataSource is a separate kind from NullConstantValueDataSource, and each needs
            // its own override.
            return default(T);
        }

        /// <summary>
        /// Returns default(T) unless overridden.
        /// </summary>
        public virtual T Visit(RetryDataDataSource dataSource)
        {
            return default(T);
        }

        /// <inheritdoc />
        public virtual T Visit(ActivityOutputDataSource dataSource)
        {
            // Without an override, a visitor that returns results silently yields null or zero for
            // activity output instead of failing.
            return default(T);
        }
    }
}
