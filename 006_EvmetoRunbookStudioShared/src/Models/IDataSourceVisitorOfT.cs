/*
 * Result-returning twin of IDataSourceVisitor with the same twelve overloads. The out modifier
 * makes it covariant, so a visitor of string can be used as a visitor of object.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IDataSourceVisitor<out T>
    {
        T Visit(ActivityOutputDataSource dataSource);
        T Visit(CertificateAssetDataSource dataSource);
        T Visit(ConnectionAssetDataSource dataSource);
        T Visit(ConstantValueDataSource dataSource);
        T Visit(CredentialAssetDataSource dataSource);
        T Visit(EmptyStringConstantValueDataSource dataSource);
        T Visit(NullConstantValueDataSource dataSource);
        T Visit(RunbookParameterDataSource dataSource);
        T Visit(PowerShellExpressionDataSource dataSource);
        T Visit(VariableAssetDataSource dataSource);
        T Visit(NullDataSource dataSource);
        T Visit(RetryDataDataSource dataSource);
    }
}
