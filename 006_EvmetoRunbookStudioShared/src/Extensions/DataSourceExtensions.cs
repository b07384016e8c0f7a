/*
 * Makes independent copies of data sources through a visitor. Copy hands a CopyDataSourceVisitor
 * to the source's Accept, which calls back the Visit overload for the source's own concrete type,
 * and that overload builds the new instance. A null source gives a new NullDataSource rather than
 * null, so the result is never null.
 */
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class DataSourceExtensions
    {
        /// <summary>
        /// Creates a copy of the source
        /// </summary>
        public static IDataSource Copy(this IDataSource source)
        {
            return source?.Accept(new CopyDataSourceVisitor()) ?? new NullDataSource();
        }

        /// <summary>
        /// There is one Visit per concrete data source type, and most call that type's copy
        /// constructor, so a field added to a source type must also be copied by that constructor.
        /// Any Visit method the interface adds must be implemented here.
        /// </summary>
        private class CopyDataSourceVisitor : IDataSourceVisitor<IDataSource>
        {
            public IDataSource Visit(ActivityOutputDataSource dataSource)
            {
                return new ActivityOutputDataSource(dataSource);
            }

            public IDataSource Visit(CertificateAssetDataSource dataSource)
            {
                return new CertificateAssetDataSource(dataSource);
            }

            public IDataSource Visit(ConnectionAssetDataSource dataSource)
            {
                return new ConnectionAssetDataSource(dataSource);
            }

            public IDataSource Visit(ConstantValueDataSource dataSource)
            {
                return new ConstantValueDataSource(dataSource);
            }

            public IDataSource Visit(CredentialAssetDataSource dataSource)
            {
                return new CredentialAssetDataSource(dataSource);
            }

            /// <summary>
            /// The empty-string, null-constant and null sources are built fresh without reading the
            /// argument.
            /// </summary>
            public IDataSource Visit(EmptyStringConstantValueDataSource dataSource)
            {
                return new EmptyStringConstantValueDataSource();
            }

            public IDataSource Visit(NullConstantValueDataSource dataSource)
            {
                return new NullConstantValueDataSource();
            }

            public IDataSource Visit(RunbookParameterDataSource dataSource)
            {
                return new RunbookParameterDataSource(dataSource);
            }

            public IDataSource Visit(PowerShellExpressionDataSource dataSource)
            {
                return new PowerShellExpressionDataSource(dataSource);
            }

            public IDataSource Visit(VariableAssetDataSource dataSource)
            {
                return new VariableAssetDataSource(dataSource);
            }

            public IDataSource Visit(NullDataSource dataSource)
            {
                return new NullDataSource();
            }

            public IDataSource Visit(RetryDataDataSource dataSource)
            {
                return new RetryDataDataSource(dataSource);
            }
        }
    }
}
