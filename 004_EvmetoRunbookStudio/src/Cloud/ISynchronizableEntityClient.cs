using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Interface describes behaviors that describe the client can synchronize the state of 
/// its in-memory state with that of the remote state.
/// </summary>
public interface ISynchronizableEntityClient<TEntity> where TEntity : AzureEntity
{
    /// <summary>
    /// Synchronize a specific <typeparamref name="TEntity"/> with the server.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task<Result> SynchronizeAsync(CancellationToken cancellationToken = default);
}
