/*
 * Data source contract exposing a type name and accepting either visitor form.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IDataSource
    {
        string TypeName { get; }

        void Accept(IDataSourceVisitor visitor);
        T Accept<T>(IDataSourceVisitor<T> visitor);
    }
}
