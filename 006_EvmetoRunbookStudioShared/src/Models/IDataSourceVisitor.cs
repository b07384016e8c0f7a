/*
 * Visitor with a void Visit overload for each of twelve data source types, reached through
 * IDataSource.Accept. A new data source type needs an overload here and in IDataSourceVisitor<T>,
 * and an implementation in every visitor.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IDataSourceVisitor
    {
        void Visit(ActivityOutputDataSource dataSource);
        void Visit(CertificateAssetDataSource dataSource);
        void Visit(ConnectionAssetDataSource dataSource);
        void Visit(ConstantValueDataSource dataSource);
        void Visit(CredentialAssetDataSource dataSource);
        void Visit(EmptyStringConstantValueDataSource dataSource);
        void Visit(NullConstantValueDataSource dataSource);
        void Visit(RunbookParameterDataSource dataSource);
        void Visit(PowerShellExpressionDataSource dataSource);
        void Visit(VariableAssetDataSource dataSource);
        void Visit(NullDataSource dataSource);
        void Visit(RetryDataDataSource dataSource);
    }
}
