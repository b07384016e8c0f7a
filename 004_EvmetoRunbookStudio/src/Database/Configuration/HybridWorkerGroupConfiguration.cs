/*
 * Applies the shared automation entity mapping to HybridWorker and adds nothing.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;
public sealed class HybridWorkerGroupConfiguration : AutomationEntityConfiguration<HybridWorker>
{

}
