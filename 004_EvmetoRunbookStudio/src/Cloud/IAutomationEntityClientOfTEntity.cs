using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Typed counterpart of IAutomationEntityClient, with cancellation on every call except
/// DeleteAsync, plus SynchronizeAsync from ISynchronizableEntityClient. It does not extend the
/// non-generic interface, so an implementer is not usable as IAutomationEntityClient unless it
/// implements that too. The AzureEntity constraint on the base interface means AutomationEntity
/// must derive from AzureEntity.
/// </summary>
public interface IAutomationEntityClient<TEntity> : ISynchronizableEntityClient<TEntity>
    where TEntity : AutomationEntity
{
    /// <summary>
    /// Create the provided <see cref="AutomationEntity"/>. If the server returns
    /// a mutated copy of the provided entity, it will be returned. Otherwise, the provided
    /// entity will be. The calling code should prefer the returned entity for pipelining.
    /// </summary>
    Task<TEntity> CreateAsync(TEntity entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete the provided <see cref="AutomationEntity"/>.
    /// </summary>
    Task DeleteAsync(TEntity entity);

    /// <summary>
    /// Refresh the provided <see cref="AutomationEntity"/> by pulling the latest state from the
    /// cloud. Note that this does not guarantee non-synchronized state, subsequent
    /// operations may update the local copy of an entity.
    /// </summary>
    /// <remarks>
    /// Refresh does not return a new <see cref="AutomationEntity"/> because its entirely plausible
    /// that an <see cref="AutomationEntity"/> exists only in memory and does not have a higher-fidelity
    /// return overload in the underlying API. Callers should prefer the provided entity for state
    /// retrieval, and the mutability of the <see cref="AutomationEntity"/> type will ensure that
    /// this refresh will be reflected to other callers.
    /// </remarks>
    Task RefreshAsync(TEntity entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update the provided <see cref="AutomationEntity"/>. If the server returns
    /// a mutated copy of the provided entity, it will be returned. Otherwise, the provided
    /// entity will be. The calling code should prefer the returned entity for pipelining.
    /// </summary>
    Task<TEntity> UpdateAsync(TEntity entity, CancellationToken cancellationToken = default);


    /// <summary>
    /// The client instance's Account
    /// </summary>
    public AutomationAccount Account { get; }
}
