using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Cloud;

/// <summary>
/// Base interface for all Automation Entity Clients to implement.
/// </summary>
/// <remarks>
/// This interface does not specify a generic type argument. When referenced
/// via this interface, the consumer is looking to operate on <see cref="AutomationEntity"/>s
/// generically, without knowing their type.
/// </remarks>
public interface IAutomationEntityClient
{
    /// <summary>
    /// Create the provided <see cref="AutomationEntity"/>. If the server returns
    /// a mutated copy of the provided entity, it will be returned. Otherwise, the provided
    /// entity will be. The calling code should prefer the returned entity for pipelining.
    /// </summary>
    Task<AutomationEntity> CreateAsync(AutomationEntity entity);

    /// <summary>
    /// Delete the provided <see cref="AutomationEntity"/>.
    /// </summary>
    Task DeleteAsync(AutomationEntity entity);

    /// <summary>
    /// Update the provided <see cref="AutomationEntity"/>. If the server returns
    /// a mutated copy of the provided entity, it will be returned. Otherwise, the provided
    /// entity will be. The calling code should prefer the returned entity for pipelining.
    /// </summary>
    Task<AutomationEntity> UpdateAsync(AutomationEntity entity);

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
    Task RefreshAsync(AutomationEntity entity);
}
