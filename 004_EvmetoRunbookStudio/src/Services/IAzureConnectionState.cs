/*
 * Entity operations against Azure Automation: the generic create and update calls return the
 * entity, while delete, download and the id-based update report success or failure as a
 * FluentResults Result and take a cancellation token.
 */
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    public interface IAzureConnectionState 
    {
        Task<TEntity> CreateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity;
        Task<TEntity> CreateOrUpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity;
        Task<Result> DeleteAsync(AutomationEntity entity, CancellationToken cancellationToken = default);
        Task<Result> DownloadAsync(AutomationEntity entity, CancellationToken cancellationToken = default);
        Task<Result> UpdateAsync(string resourceId, object values, CancellationToken cancellationToken = default);
        Task<TEntity> UpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity;
    }
}
