/*
 * Gives every IDataSourceVisitor overload an empty virtual body. A visitor derived from it
 * overrides only the data source kinds it handles and silently ignores the rest.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Abstract, so it serves only as a base. The shown data sources' Accept methods call the Visit
    /// overload that matches their own type, and an overload that is not overridden does nothing.
    /// </summary>
    public abstract class DataSourceVisitorBase : IDataSourceVisitor
    {

        /// <inheritdoc />
        public virtual void Visit(ConnectionAssetDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(ConstantValueDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(CredentialAssetDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(CertificateAssetDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(EmptyStringConstantValueDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(NullConstantValueDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(RunbookParameterDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(PowerShellExpressionDataSource dataSource) 
        { 
        }

        /// <inheritdoc />
        public virtual void Visit(VariableAssetDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(NullDataSource dataSource)
        {
        }

        /// <summary>
        /// Default no-op for retry data sources, matching the other overloads.
        /// </summary>
        public virtual void Visit(RetryDataDataSource dataSource)
        {
        }

        /// <inheritdoc />
        public virtual void Visit(ActivityOutputDataSource dataSource)
        {
        }
    }
}
